/*
 * Serves the version 2.0 user API: the current caller's profile, listing and fetching users, and
 * creating, updating, locking, re-passwording and deleting users. It also adds and removes
 * external authentication. Each action checks its input, maps request contracts to business models
 * with AutoMapper, calls IUserListService or a read service, and turns the returned result subtype
 * into an HTTP response with a switch expression. Create and update check the requested role names
 * and group ids against the current role and group lists before any change is made. Successful
 * status changes and updates also write one audit record per changed field through
 * LogUserFieldChangeAsync, alongside the records driven by the ApiAudit attributes.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterAuth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.Users;
using EVVIVIO.Master.Contracts.Responses.V2.Users;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Every action needs a bearer token that satisfies the "ApiTargetToken" policy, plus the
/// permission named on its own PermissionAuthorize attribute. Exceptions thrown by actions,
/// including the ArgumentOutOfRangeException cases below, leave through the
/// ApiExceptionFilterAttribute service filter.
/// </summary>
[ApiVersion("2.0")]
[Authorize(Policy = "ApiTargetToken", AuthenticationSchemes = "Bearer")]
[ApiController]
[Route("api/v{version:apiVersion}/users")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<UsersApiController>))]
[AuditDisplayName(Sections.Users)]
[ApiAudit(Sections.None)]
public class UsersApiController : AbstractApiController
{
    private readonly IMapper _mapper;
    private readonly IUserListService _userListService;
    private readonly IRoleReadService _roleReadService;
    private readonly IUserReadService _userReadService;
    private readonly IUserGroupsService _userGroupsService;
    private readonly ILogger<UsersApiController> _logger;
    /// <summary>
    /// The same IMasterUser instance also goes to the base class. GetCurrentUser reads its Id,
    /// Login, available groups and private-items flag.
    /// </summary>
    private readonly IMasterUser _masterUser;

    protected override Sections Section => Sections.Users;

    public UsersApiController(
        IAuditService auditService,
        IMapper mapper,
        IFeatureManager featureManager,
        IUserListService userListService,
        IRoleReadService roleReadService,
        IUserReadService userReadService,
        IUserGroupsService userGroupsService,
        IAccessGroupsService accessGroupsService,
        ILogger<UsersApiController> logger,
        IMasterUser masterUser
    ) : base(auditService, accessGroupsService, masterUser, featureManager)
    {
        _mapper = mapper;
        _userListService = userListService;
        _roleReadService = roleReadService;
        _userReadService = userReadService;
        _userGroupsService = userGroupsService;
        _logger = logger;
        _masterUser = masterUser;
    }

    [HttpGet("current")]
    [ProducesResponseType(200, Type = typeof(UserResponse))]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [PermissionAuthorize(PermissionEnum.Users_Index)]
    public async Task<IActionResult> GetCurrentUser()
    {
        // A missing stored record does not stop the response: Email falls back to an empty string
        // and the action still returns 200. UserName always comes from the login of _masterUser,
        // not from the stored record.
        var user = await _userReadService.FindByIdAsync(_masterUser.Id);

        var userResponse = new UserResponse
        {
            UserName = _masterUser.Login,
            Email = user?.Email ?? string.Empty,
        };

        var availableGroups = await _masterUser.ListAvailableGroupsAsync();

        // Each key/value pair of the available-groups dictionary becomes one
        // AccessGroupResponseItem, in the dictionary's enumeration order.
        userResponse.AccessGroups = availableGroups
            .Select(p => new AccessGroupResponseItem(p.Key, p.Value)).ToList();

        userResponse.IsPrivate = await _masterUser.UsesPrivateItemsAsync();

        return Ok(userResponse);
    }

    [HttpGet]
    [ProducesResponseType(200)]
    [PermissionAuthorize(PermissionEnum.Users)]
    public async Task<IActionResult> ListUsers([FromQuery] UserListRequest request)
    {
        // On invalid input the action returns 400 with the messages gathered from ModelState. It
        // returns before the filter is mapped or the service is called.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }

        var filter = _mapper.Map<UserListFilter>(request);
        // No sorting models are passed, and the call asks for up to int.MaxValue items starting at
        // 0. The whole filtered set is therefore returned in one response, with no paging.
        var users = await _userListService.ListAsync(
            filter,
            Array.Empty<ListSortingModel>(),
            0,
            int.MaxValue);

        var items = _mapper.Map<List<UserListItem>, List<UserListResponseItem>>(users.Items);

        return Ok(new UserListResponse(items));
    }

    [HttpGet("{userId:guid}")]
    [ProducesResponseType(200)]
    [PermissionAuthorize(PermissionEnum.Users)]
    public async Task<IActionResult> GetById([BindRequired] Guid userId)
    {
        var userListItem = await _userListService.GetByIdAsync(userId);
        // The service result is mapped straight to a response item and returned with status 200.
        var response = _mapper.Map<UserListItem, UserListResponseItem>(userListItem);

        return Ok(response);
    }

    [HttpPatch("{userId:guid}/status")]
    [ProducesResponseType(200)]
    [PermissionAuthorize(PermissionEnum.Users_Edit)]
    [ApiAudit(action: LoggableAction.EditUserStatus, changedObjectTemplate: "{Parameters[\"userId\"]}")]
    public async Task<IActionResult> UpdateUserStatus(
        Guid userId,
        [FromBody] LockUserRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }

        // The user is loaded first for two reasons: to answer 404 before any change, and to record
        // the prior status for the audit entry.
        var user = await _userListService.GetByIdAsync(userId);
        if (user == null)
        {
            _logger.LogWarning("User with ID {UserId} not found", userId);
            return NotFound();
        }

        // IsActive true maps to Active and false maps to Locked. This old value is only used in
        // the audit text.
        var currentStatus = user.IsActive ? UserStatus.Active : UserStatus.Locked;

        // Only Locked and Active reach the service. Any other enum value becomes OperationFailed
        // without a service call, so the caller gets 400.
        var result = request.UserStatus switch
        {
            UserStatus.Locked => await _userListService.LockUser(userId, request.Comment),
            UserStatus.Active => await _userListService.UnlockUser(userId, request.Comment),
            _ => new UserLockoutResult.OperationFailed(),
        };

        // The field audit is written only on success. For example, locking an active user records
        // "UserStatus" with old value "Active" and new value "Locked".
        if (result is UserLockoutResult.OperationSucceeded)
        {
            await LogUserFieldChangeAsync(userId, user.UserName, "UserStatus", currentStatus.ToString(), request.UserStatus.ToString()!);
        }

        return result switch
        {
            UserLockoutResult.OperationFailed => BadRequest(),
            UserLockoutResult.UserNotFound => NotFound(),
            UserLockoutResult.OperationSucceeded => Ok(),
            _ => BadRequest(),
        };
    }

    [HttpPut("{userId:guid}/password")]
    [ProducesResponseType(200)]
    [PermissionAuthorize(PermissionEnum.Users_Edit)]
    [ApiAudit(action: LoggableAction.EditUserPassword, changedObjectTemplate: "{Parameters[\"userId\"]}")]
    public async Task<IActionResult> UpdateUserPassword(
        Guid userId,
        [FromBody] ChangeUserPasswordRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }

        // The password and the change-required flag are passed on unchanged. The audit attribute
        // record does not store the request body.
        var result = await _userListService.UpdateUserPassword(
            userId,
            request.NewPassword,
            request.PasswordChangeRequired);

        // OperationFailed and OperationForbidden both become 400 and carry their Result payload.
        // Any other unexpected subtype becomes a plain 400.
        return result switch
        {
            ChangeUserPasswordResult.OperationFailed operationFailed => BadRequest(operationFailed.Result),
            ChangeUserPasswordResult.OperationForbidden operationForbidden => BadRequest(operationForbidden.Result),
            ChangeUserPasswordResult.PasswordChanged => Ok(),
            ChangeUserPasswordResult.UserNotFound => NotFound(),
            _ => BadRequest(),
        };
    }

    [HttpPost]
    [ProducesResponseType(typeof(MasterUserOperationResult), 200)]
    [PermissionAuthorize(PermissionEnum.Users_Create)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"auditResult.User.Id\"]}")]
    public async Task<IActionResult> CreateUser(
        [FromBody] CreateUserRequest request,
        string? fields)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }

        // Roles are checked by name against a HashSet, so the comparison is case-sensitive. Except
        // also removes duplicates. For example, requested ["Admin", "Foo", "Foo"] against
        // {"Admin"} gives "The following roles do not exist: [Foo]".
        var availableRoleNames = (await _roleReadService.GetAllAsync())
            .Select(r => r.Name)
            .ToHashSet();
        var invalidRoles = request.UserRoles.Except(availableRoleNames).ToList();
        if (invalidRoles.Count > 0)
        {
            return BadRequest($"The following roles do not exist: [{string.Join(", ", invalidRoles)}]");
        }

        // Groups come back as a dictionary keyed by group id, so the request must list ids, not
        // names. UpdateUser later uses the values of this dictionary as the group names.
        var availableGroups = await _userGroupsService.GetAllAsync(false);
        var invalidGroups = request.UserGroups.Except(availableGroups.Keys).ToList();
        if (invalidGroups.Count > 0)
        {
            return BadRequest($"The following user groups do not exist: [{string.Join(", ", invalidGroups)}]");
        }

        // The password match is an ordinal string comparison. It runs after the role and group
        // checks, so unknown roles or groups are reported first.
        if (!string.Equals(request.Password, request.ConfirmPassword))
        {
            return BadRequest("Password and ConfirmPassword do not match");
        }

        var createModel = _mapper.Map<MasterUserModel>(request);
        var result = await _userListService.CreateMasterUser(createModel);

        if (result is MasterUserOperationResult.Succeed succeed)
        {
            // The new id is stored under "auditResult.User.Id", the key the class-level ApiAudit
            // template on this action reads as the changed object. Without this call, that
            // template has no value to fill.
            this.AuditVar(succeed.User.Id, "auditResult.User.Id");
        }

        // Success builds the created response in MakeCreatedResult. Failed returns 400 with its
        // Result.
        return result switch
        {
            MasterUserOperationResult.Succeed successResult => await MakeCreatedResult(successResult, fields),
            MasterUserOperationResult.Failed failedResult => BadRequest(failedResult.Result),
            _ => BadRequest(),
        };
    }

    [HttpPost("{userId:guid}/auth")]
    [PermissionAuthorize(PermissionEnum.Users_Edit)]
    [ApiAudit(action: LoggableAction.AddUserAuth, changedObjectTemplate: "{Parameters[\"userId\"]}")]
    public async Task<IActionResult> AddExternalAuthentication(
        Guid userId,
        [FromBody] AddExternalAuthenticationRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState.GetErrorMessages());
        }

        var authInfo = _mapper.Map<MasterAuthModel>(request);

        // An unknown AuthenticationType does not return 400. It throws
        // ArgumentOutOfRangeException, which goes to the exception filter.
        var result = request.AuthenticationType switch
        {
            AuthenticationType.ActiveDirectory => await _userListService.AddActiveDirectoryAuth(userId, authInfo),
            AuthenticationType.Kerberos => await _userListService.AddKerberosAuth(userId, authInfo),
            AuthenticationType.OpenId => await _userListService.AddOpenIdAuth(userId, authInfo),
            _ => throw new ArgumentOutOfRangeException(nameof(request)),
        };

        return result switch
        {
            MasterUserOperationResult.Failed failed => BadRequest(failed.Result),
            MasterUserOperationResult.Succeed => Ok(),
            _ => throw new ArgumentOutOfRangeException(nameof(request)),
        };
    }

    [HttpDelete("{userId:guid}/auth")]
    [PermissionAuthorize(PermissionEnum.Users_Edit)]
    [ApiAudit(action: LoggableAction.RemoveUserAuth, changedObjectTemplate: "{Parameters[\"userId\"]}")]
    public async Task<IActionResult> RemoveActiveDirectoryAuthentication(
        [BindRequired] Guid userId,
        [FromBody] RemoveAuthenticationRequest request)
    {
        // The switch dispatches on AuthenticationType, so this action removes any of the three
        // kinds, not only Active Directory.
        var result = request.AuthenticationType switch
        {
            AuthenticationType.ActiveDirectory => await _userListService.RemoveActiveDirectoryAuth(userId),
            AuthenticationType.Kerberos => await _userListService.RemoveKerberosAuth(userId),
            AuthenticationType.OpenId => await _userListService.RemoveOpenIdAuth(userId),
            _ => throw new ArgumentOutOfRangeException(nameof(request)),
        };

        return result switch
        {
            MasterUserOperationResult.Failed failed => BadRequest(failed.Result),
            MasterUserOperationResult.Succeed => Ok(),
            _ => throw new ArgumentOutOfRangeException(nameof(request)),
        };
    }

    [HttpPut("{userId:guid}")]
    [PermissionAuthorize(PermissionEnum.Users_Edit)]
    [ApiAudit(action: LoggableAction.EditUser, changedObjectTemplate: "{Parameters[\"userId\"]}")]
    public async Task<IActionResult> UpdateUser(Guid userId, [BindRequired] UpdateMasterUserRequest request)
    {
        // Roles and groups are checked before the user is loaded. Invalid roles therefore give 400
        // even when the user id does not exist.
        var availableRoleNames = (await _roleReadService.GetAllAsync())
            .Select(r => r.Name)
            .ToHashSet();

        var invalidRoles = request.UserRoles.Except(availableRoleNames).ToList();
        if (invalidRoles.Count > 0)
        {
            return BadRequest($"The following roles do not exist: [{string.Join(", ", invalidRoles)}]");
        }

        var availableGroups = await _userGroupsService.GetAllAsync(false);
        var invalidGroups = request.UserGroups.Except(availableGroups.Keys).ToList();
        if (invalidGroups.Count > 0)
        {
            return BadRequest($"The following user groups do not exist: [{string.Join(", ", invalidGroups)}]");
        }

        // The current record is captured before FullUpdateUser, so that its old values can be
        // compared with the request after a successful update.
        var currentUser = await _userListService.GetByIdAsync(userId);
        if (currentUser == null)
        {
            _logger.LogWarning("User with ID {UserId} not found", userId);
            return NotFound();
        }

        var updateModel = _mapper.Map<MasterUserUpdateModel>(request);
        var updateUserRes = await _userListService.FullUpdateUser(userId, updateModel);

        if (updateUserRes is MasterUserOperationResult.Succeed)
        {
            // Each field that differs produces its own audit record. Fields that are unchanged
            // produce none.
            if (currentUser.UserName != request.UserName)
                await LogUserFieldChangeAsync(userId, currentUser.UserName, "UserName", currentUser.UserName, request.UserName);
            if (currentUser.Email != request.Email)
                await LogUserFieldChangeAsync(userId, currentUser.UserName, "Email", currentUser.Email ?? string.Empty, request.Email);

            // Roles are compared as ordered, comma-joined strings. Old "A, B" and new "B, A"
            // therefore count as a change and are logged.
            var oldRoles = string.Join(", ", currentUser.UserRoleNames ?? new List<string>());
            var newRoles = string.Join(", ", request.UserRoles);
            if (oldRoles != newRoles)
                await LogUserFieldChangeAsync(userId, currentUser.UserName, "UserRoles", $"[{oldRoles}]", $"[{newRoles}]");

            var oldGroups = string.Join(", ", currentUser.UserGroupNames ?? new List<string>());
            // The request holds group ids while the stored user holds group names, so each id is
            // turned into its name through availableGroups before the joined strings are compared.
            // The Where filter drops unknown ids, though the earlier check has already rejected
            // them.
            var newGroups = string.Join(", ", request.UserGroups.Where(gId => availableGroups.ContainsKey(gId)).Select(gId => availableGroups[gId]));
            if (oldGroups != newGroups)
                await LogUserFieldChangeAsync(userId, currentUser.UserName, "UserGroups", $"[{oldGroups}]", $"[{newGroups}]");
        }

        // Failed becomes 400 with its Result, Succeed becomes 200, and any other subtype throws.
        return updateUserRes switch
        {
            MasterUserOperationResult.Failed failedResult => BadRequest(failedResult.Result),
            MasterUserOperationResult.Succeed => Ok(),
            _ => throw new ArgumentOutOfRangeException(nameof(request))
        };
    }

    [HttpDelete("{userId}")]
    [PermissionAuthorize(PermissionEnum.Users_Delete)]
    public async Task<IActionResult> DeleteUser(string userId)
    {
        // The route has no guid constraint, so any text reaches this action. Text that is not a
        // guid gets 400 "Invalid userId format" instead of a routing 404.
        if (!Guid.TryParse(userId, out var guidUserId))
        {
            return BadRequest("Invalid userId format");
        }

        var deleteUserRes = await _userListService.DeleteMasterUser(guidUserId);

        // A Failed delete result is reported as 404, not 400, and carries its Result.
        return deleteUserRes switch
        {
            MasterUserOperationResult.Failed failedResult => NotFound(failedResult.Result),
            MasterUserOperationResult.Succeed => Ok(),
            _ => throw new ArgumentOutOfRangeException(nameof(deleteUserRes)),
        };
    }

    /// <summary>
    /// Builds one EditUser audit record for one field and stores it through the base class's
    /// AuditService. The edited user's name, not the caller's, fills the name arguments. The client
    /// IP comes from IpAddressHelper. For example, an email change on user "u1" gives the message
    /// "User u1 updated Email: old → new", with fieldName, oldValue and newValue also passed as
    /// separate arguments.
    /// </summary>
    private async Task LogUserFieldChangeAsync(Guid userId, string userName, string fieldName, string oldValue, string newValue)
    {
        var record = new AuditRecord(
            userName,
            LoggableAction.EditUser,
            Sections.None.ToString(),
            $"User {userName} updated {fieldName}: {oldValue} → {newValue}",
            IpAddressHelper.Get(Request),
            userId.ToString(),
            userName,
            "",
            "",
            "User",
            fieldName,
            oldValue,
            newValue
        );
        await AuditService.AddAuditRecord(record);
    }

    private async Task<IActionResult> MakeCreatedResult(
        MasterUserOperationResult.Succeed result,
        string? fields)
    {
        var filter = new UserListFilter();
        // The new user is found by listing every user with an empty filter and no sorting, then
        // searching for it by id. The cost grows with the total number of users.
        var createdUser = await _userListService.ListAsync(
            filter,
            Array.Empty<ListSortingModel>(),
            0,
            Int32.MaxValue);

        var items = _mapper.Map<List<UserListItem>, List<UserListResponseItem>>(createdUser.Items);
        // First throws InvalidOperationException if the created id is missing from the listing.
        var user = items.Where(u => u.Id == result.User.Id).First();

        // Two headers are set: the header named by ApiLocationHeader gets "GET" followed by the
        // users list path, and Location gets the Admin/Edit page path for the new id. Both paths
        // are built on the request's scheme and host.
        var host = $"{Request.Scheme}://{Request.Host}";
        var apiLocation = $"GET {host}/api/v2/users/";
        var userLocation = $"{host}/Admin/Edit/{result.User.Id}";

        Response.Headers[ApiLocationHeader] = apiLocation;
        Response.Headers.Location = userLocation;

        // The mapped user and the optional fields query value are passed to
        // CreatedResponseExtensions.CreatedResponse to build the response.
        return CreatedResponseExtensions.CreatedResponse(user, fields);
    }

    public override async Task<string?> GetObjectNameByIdAsync(string id)
    {
        // Blank or whitespace ids return null without a lookup.
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        // Guid.Parse throws FormatException for non-guid text. A user that is not found yields
        // null through the null-conditional access on the next line.
        var user = await _userListService.GetByIdAsync(Guid.Parse(id));

        return user?.UserName;
    }
}
