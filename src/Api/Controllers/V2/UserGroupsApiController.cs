/*
 * Exposes version 2.0 REST endpoints to list, read, create, update and delete user groups, each
 * gated by a permission attribute, with the create, update and delete calls recorded through
 * ApiAudit. Requests are mapped with AutoMapper into filters or entities and passed to the
 * user-group service, and the service's list-item view is mapped back into response objects.
 * Create and Update first check every requested group admin against the users service. If any
 * admin is unknown, they reply 400 with the unknown IDs before anything is written. The base class
 * calls GetObjectNameByIdAsync to turn an audited ID into the group's display name.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Common;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.UserGroups;
using EVVIVIO.Master.Contracts.Responses.V2.UserGroups;
using Sections = EVVIVIO.Master.Common.Enums.Sections;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Контроллер для работы с группами пользователей
/// </summary>
[ApiVersion("2.0")]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[AuditDisplayName(Sections.UserGroupsApi)]
[ApiController]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<UserGroupsApiController>))]
[ApiAudit(Sections.UserGroups)]
[Route("api/v{version:apiVersion}/userGroups")]
public class UserGroupsApiController : AbstractApiController
{
    private readonly IMapper _mapper;
    private readonly IUserGroupsService _userGroupService;
    /// <summary>
    /// In the shown code the users service is used only to confirm that requested group admins
    /// exist.
    /// </summary>
    private readonly IUsersService _usersService;
    /// <summary>
    /// Supplies the moment at which List reads the local UTC offset.
    /// </summary>
    private readonly IDateTimeProvider _dateTimeProvider;

    protected override Sections Section => Sections.UserGroups;

    /// <summary>
    /// Конструктор контроллера групп пользователей
    /// </summary>
    public UserGroupsApiController(
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IFeatureManager featureManager,
        IMasterUser masterUser,
        IMapper mapper,
        IUserGroupsService userGroupService,
        IUsersService usersService,
        IDateTimeProvider dateTimeProvider) : base(auditService, accessGroupsService, masterUser, featureManager)
    {
        _mapper = mapper;
        _userGroupService = userGroupService;
        _usersService = usersService;
        _dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// Получить список групп пользователей
    /// </summary>
    /// <remarks>
    /// Возвращает список всех групп пользователей с возможностью фильтрации по названию
    /// </remarks>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(UserGroupListResponse))]
    [PermissionAuthorize(PermissionEnum.ViewUserGroups)]
    public async Task<UserGroupListResponse> List([FromQuery] UserGroupListRequest request)
    {
        // The local offset is read at the provider's current time, so daylight saving at that
        // moment is reflected. Only its whole hours are passed on: an offset of +05:30 gives 5,
        // and -03:30 gives -3.
        var timezone = TimeZoneInfo.Local.GetUtcOffset(_dateTimeProvider.Now);
        var filter = _mapper.Map<UserGroupsListFilter>(request);
        // A start of 0 with a size of int.MaxValue asks for every matching group in one page, so
        // the response is not paged.
        var groups = await _userGroupService.ListAsync(
            filter,
            [],
            timezone.Hours,
            0,
            int.MaxValue);
        var responseItems = _mapper.Map<List<UserGroupListResponseItem>>(groups.Items);
        return new UserGroupListResponse(responseItems);
    }

    /// <summary>
    /// Создать новую группу пользователей
    /// </summary>
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(UserGroupListResponseItem))]
    [PermissionAuthorize(PermissionEnum.CreateUserGroup)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"created.Id\"]}", action: LoggableAction.Create)]
    public async Task<IActionResult> Create([FromBody] UserGroupCreateRequest request, string? fields)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }
        // Admins are checked before mapping or creating, so an unknown admin ID leaves nothing
        // persisted.
        var notExistsUserIds = await ValidateUserGroupAdminsAsync(request.UserGroupAdmins);
        if (notExistsUserIds.Any())
        {
            return BadRequest($"Users with IDs {string.Join(", ", notExistsUserIds)} not found");
        }
        var userGroup = _mapper.Map<UserGroup>(request);
        var created = await _userGroupService.CreateAsync(userGroup);
        // The group is read back as a list item so the response has the same shape as List and
        // GetById, rather than the bare entity returned by CreateAsync.
        var createdItem = await _userGroupService.GetListItemByIdAsync(created.Id);
        var responseItem = _mapper.Map<UserGroupListResponseItem>(createdItem);
        SetCreatedLocations(createdId: created.Id, apiPathTemplate: "userGroups", editPathTemplate: "userGroups");
        // Records the new ID for the audit entry, whose template reads Locals["created.Id"]; the
        // request itself has no id route value.
        AuditVar(created.Id);
        // The optional fields query value is passed through to shape the created response.
        return responseItem.CreatedResponse(fields);
    }

    /// <summary>
    /// Получить группу пользователей по идентификатору
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(UserGroupListResponseItem))]
    [ProducesResponseType(404, Type = typeof(string))]
    [PermissionAuthorize(PermissionEnum.ViewUserGroups)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        // A missing group raises ItemNotFoundException rather than returning NotFound, leaving the
        // response to the exception filter registered on the controller.
        var viewItem = await _userGroupService.GetListItemByIdAsync(id) ??
                       throw new ItemNotFoundException($"User group with id = {id} not found");
        var responseItem = _mapper.Map<UserGroupListResponseItem>(viewItem);
        return Ok(responseItem);
    }

    /// <summary>
    /// Обновить группу пользователей
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(string))]
    [ProducesResponseType(400)]
    [PermissionAuthorize(PermissionEnum.UpdateUserGroup)]
    [ApiAudit(changedObjectTemplate: "{Parameters[\"id\"]}", action: LoggableAction.Update)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] UserGroupUpdateRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }
        // Получаем существующую группу
        var existingGroup = await _userGroupService.GetByIdAsync(id);
        // Existence is checked before the admins, so a missing group gives 404 even when the admin
        // list is also invalid.
        if (existingGroup == null)
        {
            return NotFound($"User group with ID {id} not found");
        }
        var notExistsUserIds = await ValidateUserGroupAdminsAsync(request.UserGroupAdmins);
        if (notExistsUserIds.Any())
        {
            return BadRequest($"Users with IDs {string.Join(", ", notExistsUserIds)} not found");
        }
        // Обновляем только необходимые поля
        existingGroup.Name = request.Name;
        existingGroup.Description = request.Description;
        existingGroup.UsePrivateItems = request.UsePrivateItems;
        // The admin links are rebuilt from the request and replace the group's current set as a
        // whole. Sending [a, b] for a group that had [b, c] leaves a and b, and an empty list
        // removes every admin.
        var userGroupAdmins = new List<UserGroupAdmin>();
        foreach (var userGroupAdminId in request.UserGroupAdmins)
        {
            userGroupAdmins.Add(new UserGroupAdmin()
            {
                UserId = userGroupAdminId,
                UserGroupId = existingGroup.Id
            });
        }
        existingGroup.UserGroupAdmins = userGroupAdmins;
        // Обновляем группу
        await _userGroupService.UpdateAsync(existingGroup);
        return Ok();
    }

    /// <summary>
    /// Удалить группу пользователей
    /// </summary>
    [HttpDelete("{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(string))]
    [PermissionAuthorize(PermissionEnum.DeleteUserGroup)]
    [ApiAudit(changedObjectTemplate: "{Parameters[\"id\"]}", action: LoggableAction.Delete)]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // Deletion is left wholly to the service, including how an ID with no group is handled.
        await _userGroupService.DeleteAsync(id);
        return Ok();
    }

    /// <summary>
    /// Получить имя группы пользователей по идентификатору для аудита
    /// </summary>
    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A null or blank ID gives null without a lookup. Otherwise the ID is parsed as a long and
        // the group's DisplayName is returned, or null if no group has that ID.
        return string.IsNullOrWhiteSpace(id)
            ? null
            : (await _userGroupService.GetByIdAsync(long.Parse(id)))?.DisplayName;
    }
    
    /// <summary>
    /// Looks up each ID one at a time through the users service and returns those with no matching
    /// user, in input order. An empty input makes no calls and returns an empty list, and a
    /// repeated unknown ID appears once for each time it occurs.
    /// </summary>
    private async Task<List<Guid>> ValidateUserGroupAdminsAsync(IEnumerable<Guid> userIds)
    {
        var notExistUserIds = new List<Guid>();
        foreach (var userId in userIds)
        {
            var masterAppUser = await _usersService.GetUserAsync(userId.ToString());
            if (masterAppUser == null)
            {
                notExistUserIds.Add(userId);
            }
        }
        return notExistUserIds;
    }
}
