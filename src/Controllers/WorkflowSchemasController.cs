/*
 * Serves the workflow schema pages and endpoints: the list page, paged list data, CSV export,
 * creating a schema, deleting one, and starting or stopping a run. Index renders the page shell
 * with no rows, and List supplies the rows page by page. ExportToCsv streams every row that
 * matches the same filters and sorters, with no paging. Deleting is two steps: the GET shows a
 * confirmation view, and the POST checks for schedulers and event subscriptions that use the
 * schema before it deletes. Start registers a cancellation token source per workflow id in the
 * user cache, so an id that already has one is reported as in progress rather than started again.
 */
using AutoMapper;
using Master.Models.Processes.Request;
using Master.Models.Workflows.Response;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Schemas;
using EVVIVIO.Master.Workflows.Services.Contracts;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using Sections = EVVIVIO.Master.Common.Enums.Sections;
using PermissionEnum = EVVIVIO.Master.Common.Enums.PermissionEnum;

namespace Master.Controllers;

/// <summary>
/// Every action requires an authenticated user, and each action also names its own permission
/// through PermissionAuthorize.
/// </summary>
[Authorize]
[TypeFilter<Master.Filters.CommonExceptionFilter<WorkflowSchemasController>>]
public class WorkflowSchemasController : AbstractTabulatorController
{
    private readonly IStringLocalizer<WorkflowSchemasController> _localizer;
    private readonly IMapper _mapper;
    private readonly IWorkflowListService _workflowListService;
    private readonly IWorkflowSchemaService _workflowSchemaService;
    /// <summary>
    /// Holds the per-workflow cancellation token sources that Start uses to decide whether a run
    /// may begin.
    /// </summary>
    private readonly IMasterUserCacheService _masterUserCacheService;
    /// <summary>
    /// Used only by the Delete POST, to find event subscriptions that depend on a schema.
    /// </summary>
    private readonly IEventSubscriptionService _eventSubscriptionService;

    /// <summary>
    /// settingsService is handed only to the base class, and the _settingsService read by List and
    /// Start comes from there.
    /// </summary>
    public WorkflowSchemasController(IWorkflowListService workflowListService, IWorkflowSchemaService workflowSchemaService,
        IAuditService auditService, IStringLocalizer<WorkflowSchemasController> localizer, IStringLocalizer<Master.Shared.SharedResource> sharedLocalizer,
        ISettingsService settingsService, IMasterUser user, IMapper mapper, IAccessGroupsService accessGroupsService,
        IMasterUserCacheService masterUserCacheService, IAuthorizationService authorizationService, IEventSubscriptionService eventSubscriptionService) : base(
            localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService, authorizationService)
    {
        _workflowListService = workflowListService;
        _workflowSchemaService = workflowSchemaService;
        _localizer = localizer;
        _mapper = mapper;
        _masterUserCacheService = masterUserCacheService;
        _eventSubscriptionService = eventSubscriptionService;
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemasOverview)]
    public async Task<IActionResult> Index()
    {
        // The visit is audited before the view model is built.
        await AddAuditRecord(LoggableAction.Index);

        ViewData["RequestSetings"] = HttpContext.GetRequestSettings();
        // PrepareVM gets an empty query, so the rendered page holds no workflow rows of its own.
        var emptyList = new List<WorkflowListItem>().AsQueryable();
        var model = PrepareVM<WorkflowListItem>(emptyList);
        model.AllowsAutoRefresh = true;

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemasOverview)]
    [HttpPost]
    public async Task<WorkflowListResponse> List(WorkflowListRequest request)
    {
        // Skip and take page the query, while Total is the count across all pages, so the client
        // can size its pager.
        var processList = await _workflowListService.ListAsync(
            filters: request.FiltersSet,
            sorters: request.Sorters,
            skip: request.Skip,
            take: request.Take
        );

        var maintenanceMode = await _settingsService.GetMaintenanceModeAsync();

        // request.Size is echoed back unchanged, and the current maintenance flag is sent with
        // every page of rows.
        return new WorkflowListResponse(processList.Items, processList.Total, request.Size, maintenanceMode.IsMaintenanceModeActivated());
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemasOverview)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(WorkflowListRequest request, CancellationToken cancellationToken)
    {
        await AddAuditRecord(LoggableAction.Index, comment: "Workflow - export to CSV");

        // This limit, resolved by the base class, caps how many rows StreamCsvResponseAsync
        // writes.
        var maxRowsConfiguredLimit = await GetEffectiveCsvExportLimitAsync();

        // The headers are set before streaming starts, because once the body begins to flush the
        // headers can no longer change.
        Response.Headers.Append("Content-Disposition", "attachment; filename=workflows.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // The column order follows the lambdas: name, description with its line breaks removed,
        // created, modified, status, and access group.
        await StreamCsvResponseAsync(_workflowListService.StreamAsync(request.FiltersSet, request.Sorters), cancellationToken, maxRowsConfiguredLimit,
            p => p.Name,
            p => p.Description?.ReplaceLineEndings("") ?? string.Empty,
            p => p.CreatedOn.ToString(),
            p => p.ModifiedOn.ToString() ?? string.Empty,
            p =>
            {
                // The status is "Ready" unless the schema has a last instance; the time is
                // appended whenever it exists. For example, a last status of X at time T gives "X
                // (T)", and no instance with a time T still gives "Ready (T)".
                var statusValue = WorkflowStatuses.Ready.ToString();
                if (p.LastInstanceId.HasValue)
                {
                    statusValue = p.LastStatus.ToString();
                }

                var statusTimeValue = p.LastStatusTime.HasValue ? $" ({p.LastStatusTime.Value})" : string.Empty;
                var status = statusValue + statusTimeValue;

                return status;
            },
            p => p.AccessGroupName ?? string.Empty
        );

        // The body has already been written to Response, so no further content is returned.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemaAdd)]
    [HttpPost]
    public async Task<ActionResult<long>> Create([FromBody] WorkflowSchemaCreateModel model)
    {
        // A new schema starts with no access group and an activity sequence holding one default
        // activity.
        var item = new WorkflowSchemaModelCreate
        {
            Name = model.Name,
            Description = model.Description,
            AccessGroupId = null,
            ActivitySequence = new ActivitySequenceModel
            {
                Activities = new List<ActivityModel> { new() }
            }
        };
        // The new id is returned with a 200 response.
        var id = await _workflowSchemaService.CreateAsync(item);
        return Ok(id);
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemaDelete)]
    [HttpGet]
    public async Task<IActionResult> Delete(long id, string? message, string? dependentSchedulersJson, string? dependentSubscriptionsJson)
    {
        // A schema that does not exist gives a 404 before any query values are used.
        WorkflowSchemaDeleteViewItem? item;
        try
        {
            var model = await _workflowListService.GetBaseInfoByIdAsync(id);
            item = _mapper.Map<WorkflowSchemaDeleteViewItem>(model);
        }
        catch (EVVIVIO.Master.Common.Infrastructure.Exceptions.ItemNotFoundException)
        {
            return NotFound();
        }

        // The message and the two JSON values come from the query string. The POST Delete redirect
        // fills in message, and each JSON value must be an object with integer keys and string
        // values.
        if (!string.IsNullOrEmpty(message))
        {
            ViewBag.ErrorMessage = message;
        }

        if (!string.IsNullOrEmpty(dependentSchedulersJson))
        {
            ViewBag.DependentSchedulers = System.Text.Json.JsonSerializer.Deserialize<Dictionary<int, string>>(dependentSchedulersJson);
        }
        if (!string.IsNullOrEmpty(dependentSubscriptionsJson))
        {
            ViewBag.DependentSubscriptions = System.Text.Json.JsonSerializer.Deserialize<Dictionary<int, string>>(dependentSubscriptionsJson);
        }

        return View(item);
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemaDelete)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(long id)
    {
        try
        {
            // A null schedulers result means there are none. Subscriptions count as dependents
            // when they refer to this id for WorkflowStateChangedMessage with the Workflow handler
            // type.
            var dependentSchedulers = await _workflowListService.GetDependentSchedulersOfWorkflowAsync(id);
            var dependentSubscriptions = await _eventSubscriptionService.ListSubscriptionsByUsedEntityIdAsync(id, "WorkflowStateChangedMessage", EventHandlerTypes.Workflow);

            if (dependentSchedulers != null || dependentSubscriptions.Count > 0)
            {
                // delete schema will be blocked if it is used in schedulers or event subscriptions, so display delete view again with error message and suggestion to managed subscriptions and schedulers   
                var model = await _workflowListService.GetBaseInfoByIdAsync(id);
                var item = _mapper.Map<WorkflowSchemaDeleteViewItem>(model);
                // The dependents go onto the view item itself, unlike the GET path, which puts
                // them into ViewBag.
                item.DependentSchedulers = dependentSchedulers;
                item.DependentSubscriptions = dependentSubscriptions;
                item.ErrorMessage = _localizer["DependentEntitiesPresentErrorMessage"].ToString();
                return View("Delete", item);
            }

            // Deletion happens only when neither schedulers nor subscriptions depend on the
            // schema.
            await _workflowListService.DeleteByIdAsync(id);
        }
        catch (EVVIVIO.Master.Common.Infrastructure.Exceptions.ItemNotFoundException)
        {
            return NotFound();
        }
        catch (EVVIVIO.Master.Workflows.Core.Exceptions.WorkflowEditRunningException e)
        {
            // Redirects to the GET Delete with the exception message, which that action shows
            // through ViewBag.ErrorMessage.
            return RedirectToAction(nameof(Delete), new { id, message = e.Message });
        }

        return RedirectToAction("Index");
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemaStart)]
    [HttpGet]
    public async Task<ActionResult> Start(int id)
    {
        // While maintenance mode is on, starting is refused with a 500 status and a localized
        // message.
        var maintenanceMode = await _settingsService.GetMaintenanceModeAsync();
        if (maintenanceMode.IsMaintenanceModeActivated())
        {
            return StatusCode(500, _localizer["MaintenanceModeEnabled"].ToString());
        }

        try
        {
            var workflow = await _workflowListService.GetByIdAsync(id);
            // On top of the attribute permission, this checks the permission against the specific
            // workflow item.
            await ThrowExceptionIfAuthorizationIsfailed(workflow, PermissionEnum.WorkflowSchemaStart);

            // A null result means a token source is already registered for this id, so no second
            // run is launched.
            var tokenSource = await _masterUserCacheService.TryToAddWorkflowCancellationTokenAsync(id);
            if (tokenSource is not null)
            {
                // The run is discarded rather than awaited, so the request returns at once, and
                // the catch below sees only cancellations from the awaited calls before it.
                _ = _workflowListService.RunWorkflowAsync(id, WorkflowStartTypes.Manual, [], tokenSource.Token);

                return Ok("Workflow started successfully");
            }

            return Ok("Workflow in progress");
        }
        catch (TaskCanceledException)
        {
            return Ok("Workflow was canceled");
        }
    }

    [PermissionAuthorize(PermissionEnum.WorkflowSchemaStart)]
    [HttpGet]
    public async Task<IActionResult> Stop(long id)
    {
        // Unlike Start, stopping makes no maintenance-mode check, but it does apply the same
        // per-item permission check.
        var workflow = await _workflowListService.GetByIdAsync(id);
        await ThrowExceptionIfAuthorizationIsfailed(workflow, PermissionEnum.WorkflowSchemaStart);

        await _workflowListService.StopWorkflowAsync(id, true);

        return Ok("Workflow stopped successfully");
    }

    /// <summary>
    /// ControllerName is derived from this section, so the two stay in step.
    /// </summary>
    protected override Sections Section => Sections.WorkflowSchemas;

    protected override string ControllerName => Section.ToString();

    /// <summary>
    /// Returns a new, empty list on every read, so no filter fields are declared for this grid.
    /// </summary>
    protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>();
}
