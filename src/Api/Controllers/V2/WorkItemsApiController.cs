using Asp.Versioning;
using AutoMapper;
using Master.Attributes;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.WorkItems;
using EVVIVIO.Master.Contracts.Responses.V2.WorkItems;
using EVVIVIO.Master.Common.Enums;

namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[Route("api/v{version:apiVersion}/workItems")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<WorkItemsApiController>))]
[AuditDisplayName(Sections.WorkList)]
[ApiAudit(Sections.WorkDefinition)]
public class WorkItemsApiController : AbstractApiController
{
    private readonly IWorkItemsListService _workItemsListService;
    private readonly IWorkDefinitionListService _workDefinitionListService;
    private readonly IUserWorksService _workService;
    private readonly IMapper _mapper;
    private readonly IAuthorizationService _authorizationService;
    private readonly ILogger<WorkItemsApiController> _logger;

    protected override Sections Section => Sections.WorkList;

    public WorkItemsApiController(
        IWorkItemsListService workItemsListService,
        IWorkDefinitionListService workDefinitionListService,
        IUserWorksService workService,
        IMapper mapper,
        IAuthorizationService authorizationService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IAccessGroupsService accessGroupsService,
        ILogger<WorkItemsApiController> logger
    )
    : base(auditService, accessGroupsService, user, featureManager)
    {
        _workItemsListService = workItemsListService;
        _workDefinitionListService = workDefinitionListService;
        _workService = workService;
        _mapper = mapper;
        _authorizationService = authorizationService;
        _logger = logger;
    }

    /// <summary>
    /// List of work item
    /// </summary>
    /// <param name="request">Result limit and offset params</param>
    /// <returns>Work item list</returns>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(WorkItemListResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [PermissionAuthorize(PermissionEnum.AdminECM)]
    [ApiAudit(action: LoggableAction.ActionView)]
    public async Task<IActionResult> List([FromQuery] WorkItemListRequest request)
    {
        // An invalid query is answered with 400 through the audited helper, so rejected requests
        // still leave an audit record.
        if (!ModelState.IsValid)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<WorkItemFilter>(request);

        var workItemsResult = await _workItemsListService.ListAsync(
            filter,
            [],
            request.Offset,
            request.Limit
        );

        // Total comes from the service and is returned next to the page, so clients can page with
        // Offset and Limit without a separate count call.
        var response = _mapper.Map<List<WorkItemListResponseItem>>(workItemsResult.Items);

        return Ok(new WorkItemListResponse(response, workItemsResult.Total));
    }

    /// <summary>
    /// Get work item by id
    /// </summary>
    /// <param name="id">Work item id</param>
    /// <returns>Work item list response item</returns>
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(WorkItemListResponseItem))]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [PermissionAuthorize(PermissionEnum.AdminECM)]
    [ApiAudit(action: LoggableAction.ActionView)]
    public async Task<IActionResult> GetById([FromRoute] long id)
    {
        var workItemResult = await _workItemsListService.GetByIdAsync(id);
        // A missing item is thrown rather than returned, leaving the exception filter registered
        // on this controller to build the response.
        if (workItemResult is null)
        {
            throw new ItemNotFoundException($"Could not find any work item by Id: {id}");
        }

        var response = _mapper.Map<WorkItemListResponseItem>(workItemResult);

        return Ok(response);
    }

    /// <summary>
    /// Cancels the work item with the specified identifier.
    /// </summary>
    /// <remarks>The caller must have cancellation permissions on the associated work definition to perform
    /// this operation.</remarks>
    /// <param name="id">The unique identifier of the work item to cancel.</param>
    /// <returns>An <see cref="IActionResult"/> indicating the result of the cancellation operation. Returns <see
    /// cref="OkObjectResult"/> if the work item is successfully cancelled; otherwise, returns a result indicating the
    /// reason for failure (such as not found, already cancelled, or insufficient permissions).</returns>
    [HttpPost("cancel/{id}")]
    [ProducesResponseType(200, Type = typeof(WorkItemResponseBase))]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [PermissionAuthorize(PermissionEnum.WorkflowActiondCanel)]
    [ApiAudit(action: LoggableAction.Stop)]
    public async Task<IActionResult> CancelWorkItem([FromRoute] long id)
    {
        // This throws on a missing item, a missing definition or a failed permission check, so the
        // checks below only run for items the caller may act on.
        var queueItem = await GetWorkItemWithPermissionCheckAsync(id);

        // Cancel applies only to items still in New status; items that have started go through
        // stop or softStop instead.
        if (queueItem.WorkStatus != WorkStatus.New)
        {
            return BadRequest($"Task queue item with id={id} is not in New status");
        }

        // The item may change or disappear between the check above and this call. The service
        // reports that with exceptions, and each one becomes a 404 with its own message.
        try
        {
            await _workService.CancelWorkItemAsync(id);
        }
        catch (TaskHistoryNotFoundException)
        {
            return NotFound($"Task history in progress for work item id={id} not found");
        }
        catch (TaskQueueItemNotFoundException)
        {
            return NotFound($"Work item with id={id} not found");
        }

        _logger.LogInformation(
            "The cancellation of the work item was initiated. Item: {WorkItemId}",
            id
        );

        return Ok(
            new WorkItemResponseBase(id, $"Work item cancel was initiated. WorkItem: {id}")
        );
    }

    /// <summary>
    /// Stop in progress work item
    /// </summary>
    /// <param name="id">
    /// Work item id
    /// </param>
    [HttpPost("stop/{id}")]
    [ProducesResponseType(200, Type = typeof(WorkItemResponseBase))]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [PermissionAuthorize(PermissionEnum.WorkflowActiondCanel)]
    [ApiAudit(action: LoggableAction.AdminAction)]
    public async Task<IActionResult> Stop([FromRoute] long id)
    {
        var queueItem = await GetWorkItemWithPermissionCheckAsync(id);

        // Hard stop needs a running item. Unlike soft stop, it does not look at SoftStopFlag, so
        // it can still stop an item whose soft stop is pending.
        if (!queueItem.InProgress)
        {
            return BadRequest($"Task queue item with id={id} is not currently in progress");
        }

        try
        {
            await _workService.StopWorkItemAsync(id);
        }
        catch (TaskHistoryNotFoundException)
        {
            return NotFound($"Task history in progress for work item id={id} not found");
        }
        catch (TaskQueueItemNotFoundException)
        {
            return NotFound($"Work item with id={id} not found");
        }

        _logger.LogInformation("Work item stop was initiated. WorkItem: {WorkItemId}", id);

        return Ok(
            new WorkItemResponseBase(id, $"Work item stop was initiated. WorkItem: {id}")
        );
    }

    /// <summary>
    /// Soft stop in progress work item
    /// </summary>
    /// <param name="id">
    /// Work item id
    /// </param>
    [HttpPost("softStop/{id}")]
    [ProducesResponseType(200, Type = typeof(SoftStopWorkItemResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [PermissionAuthorize(PermissionEnum.WorkflowActiondCanel)]
    [ApiAudit(action: LoggableAction.DebugProcesStoped)]
    public async Task<IActionResult> SoftStop([FromRoute] long id)
    {
        var queueItem = await GetWorkItemWithPermissionCheckAsync(id);

        if (!queueItem.InProgress)
        {
            return BadRequest($"Task queue item with id={id} is not currently in progress");
        }

        // A repeated soft stop gets 409 rather than 400, so callers can tell "already requested"
        // apart from "not running".
        if (queueItem.SoftStopFlag)
        {
            return Conflict(
                $"Soft stop has already been initiated for task queue item with id={id}"
            );
        }

        try
        {
            await _workService.SoftStopWorkItemAsync(id);
        }
        catch (TaskHistoryNotFoundException)
        {
            return NotFound($"Task history in progress for work item id={id} not found");
        }
        catch (TaskQueueItemNotFoundException)
        {
            return NotFound($"Work item with id={id} not found");
        }

        _logger.LogInformation("Work item was soft stopped. WorkItem: {WorkItemId}", id);

        return Ok(
            new SoftStopWorkItemResponse(
                id,
                $"Work item was soft stopped. WorkItem: {id}",
                true
            )
        );
    }

    /// <summary>
    /// Retrieves a work item by its unique identifier, ensuring that the current user has the required permissions
    /// to access its associated work definition.
    /// </summary>
    /// <remarks>This method performs a permission check to confirm that the user is authorized to cancel
    /// the specified work item. If the user lacks the necessary permissions, an exception is thrown.</remarks>
    /// <param name="workItemId">The unique identifier of the work item to retrieve.</param>
    /// <returns>The work item corresponding to the specified identifier.</returns>
    /// <exception cref="ItemNotFoundException">Thrown if no work item exists with the specified identifier, or if the associated work definition cannot be
    /// found.</exception>
    /// <exception cref="NotAuthorizedException">Thrown if the current user does not have permission to cancel the specified work item.</exception>
    private async Task<WorkItem> GetWorkItemWithPermissionCheckAsync(long workItemId)

    {
        // The item is loaded first because permissions are tied to its work definition, not to the
        // item itself.
        var workItem =
            await _workItemsListService.GetByIdAsync(workItemId)
            ?? throw new ItemNotFoundException($"Could not find any work item by Id: {workItemId}");

        var workDefinition =
            await _workDefinitionListService.GetDefinitionByIdAsync(workItem.WorkDefinitionId)
            ?? throw new ItemNotFoundException($"Could not find any work definition by Id: {workItem.WorkDefinitionId}");

        // The first of two checks: a policy requirement evaluated against the work definition as
        // the resource. Cancel, stop and softStop all require the same WorkflowActiondCanel
        // permission here.
        var result = await _authorizationService.AuthorizeAsync(
            User,
            workDefinition,
            new PermissionRequirement(
                PermissionEnum.WorkflowActiondCanel.ToString()
                )
            );

        // Denial is thrown, not returned, so callers never receive an item the user was refused.
        if (!result.Succeeded)
        {
            throw new NotAuthorizedException(
                "A user has no permission to execute the WorkDefinition"
            );
        }

        // The second check is against the definition's access group through the base class. Both
        // checks must pass, and every action that calls this helper passes NodeCancel.
        await CheckPermissionAsync(workDefinition.AccessGroupId, PermissionEnum.WorkflowActiondCanel, LoggableAction.NodeCancel);

        return workItem;
    }

    public override Task<string> GetObjectNameByIdAsync(string id)
    {
        throw new NotSupportedException();
    }
}
