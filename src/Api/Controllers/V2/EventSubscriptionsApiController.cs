/*
 * Serves a version 2.0 HTTP API for listing, reading, creating, updating, deleting and toggling
 * event subscriptions, guarded by bearer authentication, a feature gate and a per-action
 * permission. Each action maps request DTOs to service models with AutoMapper, calls either the
 * subscription service or the list service, and maps the result back to a response DTO. Create and
 * Update run the same checks in a different order: the base permission and access-group check,
 * hand-written field checks that throw ArgumentException, ModelState, and then a FluentValidation
 * validator. Actions on an existing subscription first call GetSubscriptionWithAccessCheckAsync
 * with a permission and an operation word, and listing by a non-admin is narrowed to that user's
 * access groups.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Models.EventHandling.Response;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Responses;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using Asp.Versioning;
using EVVIVIO.Master.Contracts.Requests.V2.EventSubscriptions;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Работает с подписками на CRUD-операции над Master-сущностями.
/// </summary>
[ApiVersion("2.0")]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<EventSubscriptionsApiController>))]
[ApiController]
[Route("api/v{version:apiVersion}/eventSubscriptions")]
[AuditDisplayName(Sections.EventSubscriptions)]
[FeatureGate("EventSubscriptions")]
public partial class EventSubscriptionsApiController : AbstractApiController
{
    #region fields

    /// <summary>
    /// Маппер.
    /// </summary>
    private readonly IMapper _mapper;

    /// <summary>
    /// Сервис операций с подписками на CRUD-операции над Master-сущностями.
    /// </summary>
    private readonly IEventSubscriptionService _eventSubscriptionService;

    /// <summary>
    /// Сервис работы со списком подписок.
    /// </summary>
    private readonly IEventSubscriptionListService _eventSubscriptionListService;

    /// <summary>
    /// Валидатор для создания подписки.
    /// </summary>
    private readonly IValidator<EventSubscriptionCreateRequest> _createValidator;

    /// <summary>
    /// Валидатор для обновления подписки.
    /// </summary>
    private readonly IValidator<EventSubscriptionUpdateRequest> _updateValidator;

    /// <summary>
    /// Логгер.
    /// </summary>
    private readonly ILogger<EventSubscriptionsApiController> _logger;

    #endregion

    /// <summary>
    /// Идентификатор раздела для аудита.
    /// </summary>
    protected override Sections Section => Sections.EventSubscriptions;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="mapper">Маппер.</param>
    /// <param name="eventSubscriptionService">Сервис операций с подписками на CRUD-операции над Master-сущностями.</param>
    /// <param name="eventSubscriptionListService">Сервис работы со списком подписок.</param>
    /// <param name="createValidator">Валидатор запроса на создание подписки.</param>
    /// <param name="updateValidator">Валидатор запроса на обновление подписки.</param>
    /// <param name="logger">Логгер.</param>
    /// <param name="auditService">Сервис аудита.</param>
    /// <param name="masterUser">Мастер-юзер.</param>
    /// <param name="featureManager">Менеджер фич.</param>
    /// <param name="accessGroupsService">Сервис работы с группами доступа.</param>
    public EventSubscriptionsApiController(
        IMapper mapper,
        IEventSubscriptionService eventSubscriptionService,
        IEventSubscriptionListService eventSubscriptionListService,
        IValidator<EventSubscriptionCreateRequest> createValidator,
        IValidator<EventSubscriptionUpdateRequest> updateValidator,
        ILogger<EventSubscriptionsApiController> logger,
        IAuditService auditService,
        IMasterUser masterUser,
        IFeatureManager featureManager,
        IAccessGroupsService accessGroupsService)
        : base(auditService, accessGroupsService, masterUser, featureManager)
    {
        // The audit service, access-group service, user and feature manager go to the base class;
        // only these six dependencies are kept here.
        _mapper = mapper;
        _eventSubscriptionService = eventSubscriptionService;
        _eventSubscriptionListService = eventSubscriptionListService;
        _createValidator = createValidator;
        _updateValidator = updateValidator;
        _logger = logger;
    }


    #region API методы

    /// <summary>
    /// Возвращает список подписок.
    /// </summary>
    /// <param name="request">Параметры запроса.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(EventSubscriptionListResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.ViewEventSubscriptions)]
    public async Task<IActionResult> List(
        [FromQuery] EventSubscriptionListRequest request,
        CancellationToken cancellationToken = default)
    {
        // Binding errors from the query string are logged as one "; "-joined string, and the
        // client gets a 400 with the messages from GetErrorMessages.
        if (!ModelState.IsValid)
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)), request);
            return BadRequest(ModelState.GetErrorMessages());
        }
    
        // The mapped filter is changed below for non-admins, so it has to exist before the admin
        // branch.
        var filterSet = _mapper.Map<EventSubscriptionListRequest, EventSubscriptionListFilter>(request);

        // Admins skip the access-group narrowing and see every subscription that matches the
        // mapped filter.
        if (!_currentUser.IsAdmin)
        {
            // Only the groups in which the user holds ViewEventSubscriptions count, not every
            // group the user belongs to.
            var allowedGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.ViewEventSubscriptions);
            // Asking for a group outside the allowed set gives an empty list with 200 rather than
            // 403, so a caller cannot tell an empty group from a forbidden one.
            if (request.AccessGroupId.HasValue && !allowedGroupIds.Contains(request.AccessGroupId.Value))
            { 
                // The two numbers are the same pair that the normal path passes at the end, so
                // both responses have one shape.
                return Ok(new EventSubscriptionListResponse(new List<EventSubscriptionListResponseItem>(), 0, int.MaxValue));
            }
            // With no AccessGroupId in the request, the filter still limits results to the allowed
            // groups.
            filterSet.AllowedAccessGroupIds = allowedGroupIds;
            // Subscriptions with no access group stay visible to every non-admin who reaches this
            // point.
            filterSet.IncludeSubscriptionsWithoutAccessGroup = true;
        }
    
        // The list is not sorted and is fetched whole: offset 0 and take int.MaxValue, so paging
        // is not applied on this endpoint.
        var items = await _eventSubscriptionListService.ListAsync(
            filterSet, Array.Empty<EVVIVIO.Master.Common.Filters.Models.Paging.ListSortingModel>(),
            0,
            int.MaxValue,
            cancellationToken);

        // Only Items is mapped; any count the service returns is not passed on.
        var response = _mapper.Map<List<EventSubscriptionListItem>, List<EventSubscriptionListResponseItem>>(items.Items);

        return Ok(new EventSubscriptionListResponse(response, 0, int.MaxValue));
    }

    /// <summary>
    /// Возвращает подписку по идентификатору.
    /// </summary>
    /// <param name="id">Идентификатор записи.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(EventSubscriptionDetailsResponse))]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.ViewEventSubscriptions)]
    public async Task<IActionResult> GetById(long id, CancellationToken cancellationToken = default)
    {
        // The returned model is the edit model, which is mapped straight to the details response.
        var subscription = await GetSubscriptionWithAccessCheckAsync(id, PermissionEnum.ViewEventSubscriptions, "read", cancellationToken);
        var response = _mapper.Map<EventSubscriptionModelEdit, EventSubscriptionDetailsResponse>(subscription);
        return Ok(response);
    }

    /// <summary>
    /// Добавляет новую подписку.
    /// </summary>
    /// <param name="request">Данные подписки.</param>
    /// <param name="fields">Поля для вывода.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(EventSubscriptionDetailsResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.CreateEventSubscriptions)]
    public async Task<IActionResult> Create(
        [FromBody] EventSubscriptionCreateRequest request,
        string? fields,
        CancellationToken cancellationToken = default)
    {
        // Runs before any field check, so a caller who lacks CreateEventSubscriptions or the
        // requested AccessGroupId is stopped even if the body is malformed.
        await BaseRequestValidationAsync(PermissionEnum.CreateEventSubscriptions, LoggableAction.Add, request.AccessGroupId);
        // Failures here throw ArgumentException rather than returning 400 directly, so they are
        // handled by the exception filter set on the controller.
        ValidateRequestOrThrow(request);

        // Reached only after the hand-written checks pass, so a missing Name is reported by the
        // exception rather than by ModelState.
        if (!ModelState.IsValid)
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)), request);
            return BadRequest(ModelState.GetErrorMessages());
        }
        
        // The FluentValidation rules run last and may inspect the request asynchronously;
        // cancellation is passed to them.
        var validationResult = await _createValidator.ValidateAsync(request, cancellationToken);
        if (!validationResult.IsValid)
        {
            _logger.LogWarning("FluentValidation error: {Errors}. Request: {@Request}", string.Join("; ", validationResult.Errors.Select(x => x.ErrorMessage)), request);
            // All validator messages are joined with "; " into one plain string, unlike the
            // ModelState branch, which returns GetErrorMessages.
            return BadRequest(string.Join("; ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        var model = _mapper.Map<EventSubscriptionCreateRequest, EventSubscriptionModelNew>(request);
        // The service returns the saved edit model, whose Id is used below for the location and
        // the audit record.
        var created = await _eventSubscriptionService.CreateAsync(model, cancellationToken);
        var response = _mapper.Map<EventSubscriptionModelEdit, EventSubscriptionDetailsResponse>(created);
        // Sets the location of the new resource from its Id and the "eventSubscriptions" route
        // segment.
        SetCreatedLocations(created.Id, "eventSubscriptions", "EventSubscriptions", false);
        // Stores the new Id in the audit data under the key "created.Id".
        this.AuditVar(created.Id, "created.Id");
        // The optional fields query value is passed to CreatedResponse together with the details
        // response.
        return response.CreatedResponse(fields);
    }

    /// <summary>
    /// Редактирует подписку.
    /// </summary>
    /// <param name="id">Идентификатор подписки.</param>
    /// <param name="request">Данные подписки.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpPut("{id}")]
    [ProducesResponseType(200, Type = typeof(EventSubscriptionDetailsResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.EditEventSubscriptions)]
    public async Task<IActionResult> Update(
        long id,
        [FromBody] EventSubscriptionUpdateRequest request,
        CancellationToken cancellationToken = default)
    {
        // Access to the existing record is checked first, before the body is looked at; the
        // returned model is not used.
        await GetSubscriptionWithAccessCheckAsync(id, PermissionEnum.EditEventSubscriptions, "update", cancellationToken);
        ValidateRequestOrThrow(request);

        if (!ModelState.IsValid)
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)), request);
            return BadRequest(ModelState.GetErrorMessages());
        }
        
        // The update validator is separate from the create validator, so the two request types can
        // have different rules.
        var validationResult = await _updateValidator.ValidateAsync(request, cancellationToken);
        if (!validationResult.IsValid)
        {
            _logger.LogWarning("FluentValidation error: {Errors}. Request: {@Request}", string.Join("; ", validationResult.Errors.Select(x => x.ErrorMessage)), request);
            return BadRequest(string.Join("; ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        // Unlike Create, the permission and access-group check comes after all body checks and
        // uses the AccessGroupId from the body, which may move the subscription to another group.
        await BaseRequestValidationAsync(PermissionEnum.EditEventSubscriptions, LoggableAction.Edit, request.AccessGroupId);

        var model = _mapper.Map<EventSubscriptionUpdateRequest, EventSubscriptionModelEdit>(request);
        // The route id is set after mapping, so it overrides any Id the mapper may have set from
        // the body.
        model.Id = id;
        var updated = await _eventSubscriptionService.UpdateAsync(model, cancellationToken);
        var response = _mapper.Map<EventSubscriptionModelEdit, EventSubscriptionDetailsResponse>(updated);

        return Ok(response);
    }

    /// <summary>
    /// Удаляет подписку.
    /// </summary>
    /// <param name="id">Идентификатор подписки.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpDelete("{id}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.DeleteEventSubscriptions)]
    public async Task<IActionResult> Delete(long id, CancellationToken cancellationToken = default)
    {
        // The name is read and stored as "objName" before the access check and the delete, while
        // the record can still be found; an unparsable or unknown id gives null.
        var entityName = await GetObjectNameByIdAsync(id.ToString());
        this.AuditVar(entityName, "objName");
        // The delete runs only after this call returns for DeleteEventSubscriptions.
        await GetSubscriptionWithAccessCheckAsync(id, PermissionEnum.DeleteEventSubscriptions, "delete", cancellationToken);
        await _eventSubscriptionService.DeleteAsync(id, cancellationToken);

        return Ok();
    }
    
    /// <summary>
    /// Устанавливает статус подписки (активна/неактивна).
    /// </summary>
    /// <param name="id">Идентификатор подписки.</param>
    /// <param name="cancellationToken">Токен отмены операции.</param>
    [HttpPatch("{id}/status")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.EditEventSubscriptions)]
    public async Task<IActionResult> SetStatus(long id, CancellationToken cancellationToken = default)
    {
        // The current model is needed because the new status is derived from it.
        var subscription = await GetSubscriptionWithAccessCheckAsync(id, PermissionEnum.EditEventSubscriptions, "update", cancellationToken);
        // The status is flipped rather than set from input: an active subscription becomes
        // inactive and an inactive one becomes active.
        await _eventSubscriptionListService.SetStatusAsync(id, !subscription.IsActive, cancellationToken);
        // The message describes the new state from the old flag: if IsActive was true, the
        // subscription was just deactivated.
        return Ok(subscription.IsActive ? "Event subscription deactivated" : "Event subscription activated");
    }
    #endregion
    
    #region public методы

    /// <inheritdoc />
    public override async Task<string?> GetObjectNameByIdAsync(string id)
    {
        // A non-numeric id such as "abc" skips the lookup and returns null.
        if (long.TryParse(id, out var longId))
        {
            // Only ItemNotFoundException becomes null; any other exception from the service
            // propagates to the caller.
            try
            {
                var model = await _eventSubscriptionService.GetByIdAsync(longId);
                // For id "42" this returns the stored Name of subscription 42.
                return model.Name;
            }
            catch (ItemNotFoundException)
            {
                return null;
            }
        }

        return null;
    }
    
    #endregion
    
    #region private методы

    /// <summary>
    /// Shared by Create and Update; checks run in order and the first failure throws, so a client
    /// sees one message at a time.
    /// </summary>
    private static void ValidateRequestOrThrow(EventSubscriptionApiModel request)
    {
        if (string.IsNullOrWhiteSpace(request.Name))
            throw new ArgumentException("'Name' is requred field");
        // The limit is inclusive of 100: a 100-character Name passes and 101 characters fail.
        if (request.Name.Length > 100)
            throw new ArgumentException("The 'Name' field must be less than 100 characters");
        // An AccessGroupId of 0 passes; only negative values are rejected.
        if (request.AccessGroupId.HasValue && request.AccessGroupId.Value < 0)
            throw new ArgumentException("'id' has an invalid value");
        if (string.IsNullOrWhiteSpace(request.ObservableEntityId))
            throw new ArgumentException("'ObservableEntityId' is requred field");
        // The id travels as a string but must parse as a long: "12" passes, "12a" fails, and "-5"
        // also parses.
        if (!long.TryParse(request.ObservableEntityId, out _))
            throw new ArgumentException("'ObservableEntityId' has an invalid value");
        // Confirming the type is a defined enum value here means the switch in
        // GetAvailableObservableEntityStatuses hits its default only for defined types that it has
        // no case for.
        if (!Enum.IsDefined(typeof(ObservableEntityTypes), request.ObservableEntityType))
            throw new ArgumentException("'ObservableEntityType' is not defined or has an invalid value");
        if (string.IsNullOrWhiteSpace(request.ActionEntityId))
            throw new ArgumentException("'ActionEntityId' is requred field");
        if (!long.TryParse(request.ActionEntityId, out _))
            throw new ArgumentException("'ActionEntityId' has an invalid value");
        // A defined value is still rejected when it is Unknown.
        if (!Enum.IsDefined(typeof(EventHandlerActionTypes), request.HandlerType) || request.HandlerType == EventHandlerActionTypes.Unknown)
            throw new ArgumentException("'HandlerType' is not defined or has an invalid value");
        // The status is nullable in the request and must be present before the list lookup below,
        // which uses .Value.
        if (request.ObservableEntityStatus == null)
            throw new ArgumentException("'ObservableEntityStatus' is requred field");
        // Valid statuses depend on the entity type, so the same integer can be accepted for one
        // type and rejected for another.
        var availableStatuses = GetAvailableObservableEntityStatuses(request.ObservableEntityType);
        if (!availableStatuses.Contains(request.ObservableEntityStatus.Value))
            throw new ArgumentException("'ObservableEntityStatus' is invalid. Available values: " + string.Join(", ", availableStatuses));
    }

    private static void ValidateIdOrThrow(long id)
    {
        if (id < 0)
            throw new ArgumentException("'id' has an invalid value");
    }
    
    /// <summary>
    /// Returns the status values allowed for a type as their integer values, for comparison with
    /// the request's integer status.
    /// </summary>
    private static int[] GetAvailableObservableEntityStatuses(ObservableEntityTypes observableEntityType)
    {
        switch (observableEntityType)
        {
            // Work statuses are offered except None.
            case ObservableEntityTypes.DataQueueWork:
                return Enum.GetValues<WorkStatus>()
                    .Where(status => status != WorkStatus.None)
                    .Select(status => (int)status)
                    .ToArray();
            // Workflow statuses come from the workflows contracts enum, again without None.
            case ObservableEntityTypes.Workflow:
                return Enum.GetValues<EVVIVIO.Master.Workflows.Contracts.Models.WorkflowStatuses>()
                    .Where(status => status != EVVIVIO.Master.Workflows.Contracts.Models.WorkflowStatuses.None)
                    .Select(status => (int)status)
                    .ToArray();
            // Every DataQueueStatus value is returned, with no value filtered out.
            case ObservableEntityTypes.DataQueue:
                return Enum.GetValues<DataQueueStatus>()
                    .Select(status => (int)status)
                    .ToArray();
            // Any other entity type throws, which in turn fails the request's validation.
            default:
                throw new ArgumentException("'ObservableEntityType' is not defined or has an invalid value");
        }
    }
    
    #endregion
}
