/*
 * Serves the scheduler pages: a grid page whose rows come from a paged list action, a CSV export,
 * create, edit and delete forms, and a status toggle. Stored scheduler records are read and
 * written through the list service, while the scheduler service adds and removes the matching
 * jobs. After an edit or a status change, the job is brought in line with the saved record, and an
 * edit also publishes an update event. The index page and the status toggle both use
 * PrepareChangeStatusResponseDataAsync to report the earliest upcoming execution across all
 * schedulers.
 */
using AutoMapper;
using Master.Extensions;
using Master.Filters;
using Master.Models.Schedulers.Request;
using Master.Models.Schedulers.Response;
using Master.UserAuth.Permissions;
using Master.ViewModels.Schedulers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.BusinessLogic;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Master.Controllers;

/// <summary>
/// Every action needs an authenticated user and its own permission attribute. Exceptions that
/// escape an action go to CommonExceptionFilter. The base class supplies the audit helpers,
/// PrepareVM, access-group lookups and the _currentUser used throughout.
/// </summary>
[Authorize]
[TypeFilter(typeof(CommonExceptionFilter<SchedulersController>))]
public class SchedulersController(IAuditService auditService,
                                  IStringLocalizer<SchedulersController> localizer,
                                  IStringLocalizer<Shared.SharedResource> sharedLocalizer,
                                  IDataEventHubService dataEventHubService,
                                  ISchedulerService schedulerService,
                                  ISchedulerListService schedulerListService,
                                  ISettingsService settingsService,
                                  ILogger<SchedulersController> logger,
                                  IMasterUser user,
                                  IMapper mapper,
                                  IWorkflowListService workflowListService,
                                  IWorkDefinitionListService workDefinitionListService,
                                  IScheduleTypeService scheduleTypeService,
                                  IAccessGroupsService accessGroupsService)
    : AbstractTabulatorController(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
{
    /// <summary>
    /// Used only after a successful edit, to announce that a scheduler changed.
    /// </summary>
    private readonly IDataEventHubService _dataEventHubService = dataEventHubService;

    /// <summary>
    /// Manages the running jobs; this is separate from the stored records handled by
    /// _schedulerListService, so every change must update both.
    /// </summary>
    private readonly ISchedulerService _schedulerService = schedulerService;
    private readonly ISchedulerListService _schedulerListService = schedulerListService;
    private readonly ILogger<SchedulersController> _logger = logger;
    private readonly IMapper _mapper = mapper;
    private readonly IWorkflowListService _workflowListService = workflowListService;
    private readonly IWorkDefinitionListService _workDefinitionListService = workDefinitionListService;
    private readonly IScheduleTypeService _scheduleTypeService = scheduleTypeService;

    /// <summary>
    /// Payload for the index page's ViewData and for the JSON result of ChangeStatusAsync.
    /// </summary>
    private class SchedulerNextExecutionResponse
    {
        /// <summary>
        /// Id of the scheduler whose status was toggled; null when the data is built for the index
        /// page.
        /// </summary>
        public long? SchedulerId { get; set; }

        /// <summary>
        /// Next execution of the toggled scheduler; null when it has none, for example after it was
        /// deactivated.
        /// </summary>
        public DateTime? SchedulerExecutionTime { get; set; }

        /// <summary>
        /// Marked required but nullable, so an initializer must set it, though it may still be
        /// null.
        /// </summary>
        public required DateTime? NextExecutionTime { get; set; }

        /// <summary>
        /// Name of the work definition, or else the workflow definition, of the earliest scheduler;
        /// empty when it has neither.
        /// </summary>
        public required String NextTaskOrProcess { get; set; }
    }

    protected override Sections Section => Sections.Schedulers;
    protected override string ControllerName => "Schedulers";

    [PermissionAuthorize(PermissionEnum.GetSchedulers)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.Read);

        // The page model starts with no rows; the List action returns the paged rows separately.
        IndexViewModel<SchedulerListItem> model = PrepareVM(new List<SchedulerListItem>().AsQueryable());

        // This check is per user only: no single record is involved here, so access groups are not
        // consulted.
        ViewBag.IsDisabled = !await _currentUser.HasPermissionAsync(PermissionEnum.EditScheduler);

        // Passing no scheduler leaves SchedulerId and SchedulerExecutionTime null. A null result,
        // meaning no scheduler has a next execution time, makes both ViewData entries null.
        SchedulerNextExecutionResponse? schedulerUrlParameterData = await PrepareChangeStatusResponseDataAsync();

        ViewData["NextExecutionTime"] = schedulerUrlParameterData?.NextExecutionTime.ToDateTimeString(RuntimeContext.TimeZoneOffset);
        ViewData["NextTaskOrProcess"] = schedulerUrlParameterData?.NextTaskOrProcess;

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.GetSchedulers)]
    [HttpPost]
    public async Task<SchedulerListResponse> List(SchedulerListRequest request)
    {
        // Skip and Take are passed straight through, and the total count goes back with the
        // requested page size.
        var list = await _schedulerListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

        return new SchedulerListResponse(list.Items, list.Total, request.Size);
    }

    [PermissionAuthorize(PermissionEnum.GetSchedulers)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(SchedulerListRequest request)
    {
        await AddAuditRecord(LoggableAction.Export, comment: "Schedulers - export to CSV");

        // A null limit means unlimited, so the query below then asks for up to int.MaxValue rows.
        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

        var list = await _schedulerListService.ListAsync(request.FiltersSet, request.Sorters, 0, csvExportLimit ?? int.MaxValue);

        var stream = new MemoryStream();
        // Column order is active flag, work definition, workflow, schedule, next execution, author
        // offset, access group, created and modified. Dates use an invariant day.month.year
        // 24-hour format, and missing values become empty strings.
        PrepareCsvString(stream, list.Items, csvExportLimit,
            s => s.IsActive.ToString(),
            s => s.WorkDefinition != null ? s.WorkDefinition.Name : string.Empty,
            s => s.WorkflowDefinition != null ? s.WorkflowDefinition.Name : string.Empty,
            s => s.ScheduleDefinition.Name,
            s => s.NextExecutionTime.HasValue ? s.NextExecutionTime.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty,
            s => s.AuthorTimeZoneOffset,
            s => s.AccessGroup != null ? s.AccessGroup.Name : string.Empty,
            s => s.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            s => s.ModifiedOn.HasValue ? s.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : ""
            );
        // The CSV was just written into the stream, so it is rewound; otherwise the file result
        // would send nothing.
        stream.Position = 0;

        return File(stream, "text/csv", "schedulers.csv");
    }

    [PermissionAuthorize(PermissionEnum.AddScheduler)]
    public async Task<IActionResult> Create()
    {
        // Called with no model, so none of the dropdowns has a preselected value.
        await FillViewDataAsync();

        // Only access groups in which the user holds AddScheduler are offered.
        var model = new SchedulerViewModel
        {
            AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.AddScheduler)
        };

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.AddScheduler)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(SchedulerViewModelCreate model)
    {
        if (ModelState.IsValid)
        {
            // The returned id is used only to identify the new record in the audit entry.
            var newId = await _schedulerListService.CreateAsync(_mapper.Map<SchedulerModelCreate>(model));
            await AddAuditRecord(LoggableAction.Create, newId, $"Scheduler was created successfully", $"Scheduler: {newId}");
            return RedirectToAction(nameof(Index));
        }

        // A failed validation is still audited, with the collected model-state errors as the
        // comment.
        await AddAuditRecord(LoggableAction.Create, comment: CollectStateErrorMessages());

        // Rebuilds the dropdowns with the posted selections preselected, because the form is shown
        // again.
        await FillViewDataAsync(model);

        model.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.AddScheduler);

        return View(model);
    }

    /// <summary>
    /// Only read permission is needed; users without edit rights get the same form in a disabled
    /// state.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.GetSchedulers)]
    public async Task<IActionResult> Edit(long id)
    {
        try
        {
            var scheduler = await _schedulerListService.GetByIdAsync(id);
            var model = _mapper.Map<SchedulerViewModelEdit>(scheduler);

            await FillViewDataAsync(model);

            model.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EditScheduler);

            // A scheduler with no access group has no group restriction. Otherwise the user must
            // hold EditScheduler within that group.
            var hasAccessGroupPermission = scheduler.AccessGroupId == null ||
                await _currentUser.CheckAccessGroupAsync(scheduler.AccessGroupId, PermissionEnum.EditScheduler);

            ViewBag.IsDisabled = !(await CurrentUserHasPermissionAsync(PermissionEnum.EditScheduler) && hasAccessGroupPermission);

            await AddAuditRecord(LoggableAction.Read, id, $"Scheduler \"{scheduler.Id}\" was read", "Scheduler: " + scheduler.Id.ToString());

            return View(model);
        }
        catch (ItemNotFoundException)
        {
            // An unknown id surfaces from GetByIdAsync as ItemNotFoundException and becomes a 404.
            return NotFound();
        }
    }

    [PermissionAuthorize(PermissionEnum.EditScheduler)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(SchedulerViewModelEdit model)
    {
        if (ModelState.IsValid)
        {
            try
            {
                // The access group is checked against the stored record, not against the group in
                // the posted form.
                var existingScheduler = await _schedulerListService.GetByIdAsync(model.Id);
                var hasAccessGroupPermission = existingScheduler.AccessGroupId == null ||
                    await _currentUser.CheckAccessGroupAsync(existingScheduler.AccessGroupId, PermissionEnum.EditScheduler);
                if (!hasAccessGroupPermission)
                {
                    return Forbid();
                }

                await _schedulerListService.UpdateAsync(_mapper.Map<SchedulerModelEdit>(model));

                // Re-reads the saved record so that the job is built from what was actually
                // persisted.
                var dbScheduler = await _schedulerListService.GetByIdAsync(model.Id);

                // The old job is always removed first, so a deactivated or changed scheduler
                // leaves no stale job. A new job is added only while the scheduler is active.
                await _schedulerService.RemoveJobAsync(dbScheduler.Id);

                if (model.IsActive)
                {
                    await _schedulerService.AddOrUpdateJobAsync(dbScheduler);
                }

                await AddAuditRecord(LoggableAction.Modify, model.Id, $"Scheduler was edited successfully", $"Scheduler: {model.Id}");

                await _dataEventHubService.SchedulerUpdateAsync(model.Id);
            }
            catch (ConcurrentUpdateException updateEx)
            {
                _logger.LogError(updateEx, "An error occurred during the scheduler {SchedulerId} updating", model.Id);
                await AddAuditRecord(LoggableAction.Modify, model.Id, updateEx.Message, $"Scheduler: {model.Id}");

                var scheduler = await _schedulerListService.GetByIdAsync(model.Id);
                var dbScheduler = scheduler;
                if (dbScheduler == null)
                {
                    return NotFound();
                }
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and audited, then rethrown so the exception filter
                // produces the response.
                _logger.LogError(e, "An error occurred during the scheduler {SchedulerId} updating", model.Id);
                await AddAuditRecord(LoggableAction.Modify, model.Id, e.Message, $"Scheduler: {model.Id}");
                throw;
            }

            return RedirectToAction(nameof(Index));
        }
        else
        {
            // The form is shown again, so the disabled state is recomputed from the stored
            // record's access group just as on the GET.
            var scheduler = await _schedulerListService.GetByIdAsync(model.Id);
            var hasAccessGroupPermission = scheduler.AccessGroupId == null ||
                await _currentUser.CheckAccessGroupAsync(scheduler.AccessGroupId, PermissionEnum.EditScheduler);

            ViewBag.IsDisabled = !(await CurrentUserHasPermissionAsync(PermissionEnum.EditScheduler) && hasAccessGroupPermission);

            await AddAuditRecord(LoggableAction.Modify, model.Id, comment: CollectStateErrorMessages(), $"Scheduler: {model.Id}");
        }

        await FillViewDataAsync(null);

        // The access-group list is not part of the posted values the actions read, so it is
        // rebuilt before the form is shown again.
        model.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EditScheduler);

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.EditScheduler)]
    [HttpPost]
    public async Task<ActionResult> ChangeStatusAsync(int id, bool isActive)
    {
        SchedulerModelEdit scheduler;
        try
        {
            // The service both changes the flag and returns the updated record. A missing id or a
            // refused access check arrive as exceptions and are mapped to 404 and 403.
            scheduler = await _schedulerListService.UpdateSchedulerStatusAsync(id, isActive);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (NotAuthorizedException)
        {
            return Forbid();
        }

        // Brings the job in line with the new flag: an active scheduler gets its job added or
        // updated, an inactive one has it removed.
        if (scheduler.IsActive)
        {
            await _schedulerService.AddOrUpdateJobAsync(scheduler);
        }
        else
        {
            await _schedulerService.RemoveJobAsync(scheduler.Id);
        }

        // Built after the status change, so the toggled scheduler's own next execution reflects
        // its new state.
        var responseData = await PrepareChangeStatusResponseDataAsync(scheduler);

        // A null login is written as an empty string in the log and audit message.
        var user = _currentUser.Login ?? string.Empty;

        var message = $"Scheduler id: {scheduler.Id}, \"IsActive\" status was changed to {scheduler.IsActive} by {user}";

        _logger.LogInformation(message);
        await AddAuditRecord(LoggableAction.Modify, id, comment: message);

        // The body is the SchedulerNextExecutionResponse, or null when no scheduler has a next
        // execution time.
        return Ok(responseData);
    }

    [PermissionAuthorize(PermissionEnum.DeleteScheduler)]
    public async Task<IActionResult> Delete(long id)
    {
        var scheduler = await _schedulerListService.GetByIdAsync(id);
        // Unlike the other actions, a missing scheduler is detected here by a null check rather
        // than by an exception.
        if (scheduler == null)
        {
            return NotFound();
        }

        var model = _mapper.Map<SchedulerViewModelDelete>(scheduler);

        await AddAuditRecord(LoggableAction.Read, id, $"Scheduler \"{scheduler.Id}\" was read", "Scheduler: " + scheduler.Id.ToString());

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.DeleteScheduler)]
    [HttpPost, ActionName("Delete")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        // Delete rights inside the scheduler's access group are checked separately from the
        // DeleteScheduler permission attribute.
        var scheduler = await _schedulerListService.GetByIdAsync(id);

        var hasAccessGroupPermission = scheduler.AccessGroupId == null ||
                await _currentUser.CheckAccessGroupAsync(scheduler.AccessGroupId, PermissionEnum.DeleteScheduler);
        if (!hasAccessGroupPermission)
        {
            return Forbid();
        }

        try
        {
            // The job is removed before the record is deleted.
            await _schedulerService.RemoveJobAsync(scheduler.Id);

            string deletedObjectName = $"Deleted_Scheduler_{scheduler.Id}";

            await _schedulerListService.DeleteAsync(id);

            await AddAuditRecord(LoggableAction.Delete, scheduler.Id, $"Scheduler was deleted successfully", deletedObjectName);

            return RedirectToAction(nameof(Index));
        }
        catch (Exception e)
        {
            // The audit comment holds the full exception text, and the user is sent back to the
            // delete confirmation page.
            _logger.LogError(e, "An error occurred during the scheduler {SchedulerId} deleting", scheduler.Id);
            await AddAuditRecord(LoggableAction.Delete, scheduler.Id, e.ToString(), $"Scheduler: {scheduler.Id}");

            return RedirectToAction(nameof(Delete), id);
        }
    }

    /// <summary>
    /// Fills the three dropdown lists and the client time-zone offset. When a scheduler is given,
    /// its current choices are preselected.
    /// </summary>
    private async System.Threading.Tasks.Task FillViewDataAsync(SchedulerViewModel? scheduler = null)
    {
        // The empty filter and empty sorting load workflows in the list service's default form.
        // The names are then ordered without regard to case.
        var activeWorkflowSchemasList = await _workflowListService.ListAsync(new WorkflowListFilter(), Array.Empty<EVVIVIO.Master.Common.Filters.Models.Paging.ListSortingModel>());
        var workflowSchemasList = activeWorkflowSchemasList.Items
            .Select(x => new { x.Id, x.Name })
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var workDefinitionsList = await _workDefinitionListService.ListAllWorkDefinitionsAsync();
        var scheduleDefinitionList = await _scheduleTypeService.FindByModeAsync(EVVIVIO.Master.Common.Models.Enums.ScheduleTypeMode.All);

        // Schedule types of every mode are offered, ordered by title.
        ViewData["ScheduleDefinitionId"] = new SelectList(scheduleDefinitionList.OrderByTitle().ToList(), "Id", "Title", scheduler?.ScheduleDefinitionId);
        ViewData["WorkDefinitionId"] = new SelectList(workDefinitionsList.OrderByTitle().ToList(), "Id", "Title", scheduler?.WorkDefinitionId);
        ViewData["WorkflowSchemaId"] = new SelectList(workflowSchemasList, "Id", "Name", scheduler?.WorkflowSchemaId);

        ViewData["ClientTimeZoneOffset"] = RuntimeContext.TimeZoneOffset;
    }

    private async Task<SchedulerNextExecutionResponse?> PrepareChangeStatusResponseDataAsync(SchedulerModelEdit? scheduler = null)
    {
        // Loads schedulers with an empty filter and keeps only those that have a next execution
        // time.
        var activeSchedulerList = await _schedulerListService.ListAsync(new EVVIVIO.Master.Common.Filters.Models.Filters.SchedulerListFilter(), Array.Empty<EVVIVIO.Master.Common.Filters.Models.Paging.ListSortingModel>());

        var nearestSchedulerList = activeSchedulerList.Items
                .Where(w => w.NextExecutionTime.HasValue)
                .ToList();

        // Looks up the toggled scheduler only among those with a time, so a scheduler without a
        // next execution gives null here.
        var currentScheduler = scheduler != null ? nearestSchedulerList.FirstOrDefault(f => f.Id == scheduler.Id) : null;

        SchedulerListItem? nearestScheduler = null;
        var nextTaskOrProcess = string.Empty;
        if (nearestSchedulerList.Count > 0)
        {
            // Picks the earliest time. For example, with next executions 5 and 2 minutes away, the
            // one 2 minutes away is chosen. Its work definition name is preferred over its
            // workflow name.
            nearestScheduler = nearestSchedulerList.MinBy(m => m.NextExecutionTime);
            nextTaskOrProcess = nearestScheduler?.WorkDefinition?.Name ?? nearestScheduler?.WorkflowDefinition?.Name ?? string.Empty;
        }

        // Returns null when no scheduler has a next execution time, even if a scheduler was
        // toggled.
        return nearestScheduler != null ? new SchedulerNextExecutionResponse
        {
            SchedulerId = scheduler?.Id,
            SchedulerExecutionTime = currentScheduler?.NextExecutionTime,
            NextExecutionTime = nearestScheduler.NextExecutionTime,
            NextTaskOrProcess = nextTaskOrProcess
        } : null;
    }
}
