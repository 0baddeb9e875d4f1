/*
 * Backs the work items grid: it lists and exports work items, and lets a user cancel, stop or
 * soft-stop a single item. List and ExportToCsv copy the definition, queue and item ids from the
 * request parameters onto the filter set before querying. The three control actions share one
 * shape. Each audits the attempt, checks the user's access group on the item's work definition
 * through CheckWorkItemPermissionAsync, and calls the matching IUserWorksService method. Not-found
 * and authorization exceptions are turned into 404 and 403 replies with localized text.
 */
using Master.Models.WorkItems.Request;
using Master.Models.WorkItems.Response;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.ViewModels;
using AutoMapper;
using Master.Models.Tasks.Response;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Threading;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Controllers;

    public class WorkItemsController : AbstractTabulatorController
    {
        private readonly IWorkItemsListService _workItemsListService;
        private readonly IUserWorksService _workService;
        private readonly IWorkDefinitionListService _workDefinitionListService;

        protected override Sections Section => Sections.WorkItems;

        public WorkItemsController(
            IWorkItemsListService workItemsListService,
            IUserWorksService workService,
            IWorkDefinitionListService workDefinitionListService,
            IStringLocalizer<WorkItemsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper,
            IAccessGroupsService accessGroupsService
        ) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _workItemsListService = workItemsListService;
            _workService = workService;
            _workDefinitionListService = workDefinitionListService;
        }

        [PermissionAuthorize(PermissionEnum.WorkItems)]
        public async Task<IActionResult> Index()
        {
            // Each page open is audited as a read.
            await AddAuditRecord(LoggableAction.Read);
            var vm = PrepareVM(new List<IndexViewModel>().AsQueryable());
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.WorkItems)]
        [HttpPost]
        public async Task<WorkItemsResponse> List(
            WorkItemsRequest request, 
            long? workDefinitionId, 
            long? workQueueId,
            long? workItemId
        )
        {
            // Recorded on every grid page request, not only when the page first loads.
            await AddAuditRecord(LoggableAction.Read);
            // Ids from the parameters replace any in the posted filters, and a null id clears that
            // filter.
            request.FiltersSet.WorkDefinitionId = workDefinitionId;
            request.FiltersSet.WorkQueueId = workQueueId;
            request.FiltersSet.WorkItemId = workItemId;
            var items = await _workItemsListService.ListAsync(
                request.FiltersSet,
                request.Sorters,
                request.Skip,
                request.Take);
            // Only Items and Total are passed on from the list result, plus the page size the grid
            // asked for.
            return new WorkItemsResponse(
                items.Items,
                items.Total,
                request.Size);
        }

        [PermissionAuthorize(PermissionEnum.WorkItems)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(
            WorkItemsRequest request, 
            long? workDefinitionId,
            long? workQueueId,
            long? workItemId,
            CancellationToken cancellationToken)
        {
            await AddAuditRecord(
                LoggableAction.Read,
                comment: "WorkItems - export to CSV"
            );

            request.FiltersSet.WorkDefinitionId = workDefinitionId;
            request.FiltersSet.WorkQueueId = workQueueId;
            request.FiltersSet.WorkItemId = workItemId;
            // The headers go out before streaming because StreamCsvResponseAsync writes the body
            // directly.
            int? rowLimit = await GetEffectiveCsvExportLimitAsync();
            Response.Headers.Append("Content-Disposition", "attachment; filename=WorkItems.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Eleven columns in this order. A null LastStartTime, ProcessEndTime, queue or agent
            // becomes an empty field, for example an item with no ProcessEndTime gets an empty end
            // column. The times use ToString, so their format follows the server's current
            // culture.
            await this.StreamCsvResponseAsync(
                _workItemsListService.StreamAsync(request.FiltersSet, request.Sorters),
                cancellationToken,
                rowLimit,
                w => w.Id.ToString(),
                w => w.StartType.ToString(),
                w => w.WorkStatus.ToString(),
                w => w.EntryTime.ToString(),
                w => w.LastStartTime?.ToString() ?? string.Empty,
                w => w.ProcessEndTime?.ToString() ?? string.Empty,
                w => w.UserLaunch.Name,
                w => w.WorkDefinition.Name,
                w => w.Queue?.Name ?? string.Empty,
                w => w.Agent?.Name ?? string.Empty,
                w => w.AgentVersion);

            // The body has already been sent, so EmptyResult adds nothing.
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.WorkItemsEdit)]
        [HttpPost]
        public async Task<IActionResult> CancelWorkItem(long id)
        {
            // The audit record is written before the permission check, so attempts that end in 404
            // or 403 are recorded as well.
            await AuditService.AddAuditRecord(_currentUser.Login, LoggableAction.ManualCancelWorkItem, Section, id.ToString(), "WorkItem cancel was initiated (manually)");

            try
            {
                // Throws NotAuthorizedException when the user's access group lacks the permission
                // on the item's definition, and the catch below answers that with 403.
                await CheckWorkItemPermissionAsync(id, PermissionEnum.WorkItemsEdit);
                await _workService.CancelWorkItemAsync(id);
            }
            catch (TaskHistoryNotFoundException ex)
            {
                // The id carried by the exception is formatted into the localized not-found
                // message.
                return NotFound(string.Format(Localizer["TaskHistoryNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (TaskQueueItemNotFoundException ex)
            {
                return NotFound(string.Format(Localizer["TaskQueueItemNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (NotAuthorizedException)
            {
                return StatusCode(StatusCodes.Status403Forbidden, Localizer["NoRightsToPerformAction"].Value);
            }

            // Replies 200 with localized text. Exception types other than the three caught above
            // are not handled here and propagate.
            return Ok(Localizer["TaskQueueItemCancellationWasInitiated"].ToString());
        }

        [PermissionAuthorize(PermissionEnum.WorkItemsEdit)]
        [HttpPost]
        public async Task<IActionResult> StopWorkItem(long id)
        {
            // Same flow as CancelWorkItem, but it calls StopWorkItemAsync and audits as
            // ManualStopWorkItem.
            await AuditService.AddAuditRecord(_currentUser.Login, LoggableAction.ManualStopWorkItem, Section, id.ToString(), "WorkItem stop was initiated (manually)");

            try
            {
                await CheckWorkItemPermissionAsync(id, PermissionEnum.WorkItemsEdit);
                await _workService.StopWorkItemAsync(id);
            }
            catch (TaskHistoryNotFoundException ex)
            {
                return NotFound(string.Format(Localizer["TaskHistoryNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (TaskQueueItemNotFoundException ex)
            {
                return NotFound(string.Format(Localizer["TaskQueueItemNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (NotAuthorizedException)
            {
                return StatusCode(StatusCodes.Status403Forbidden, Localizer["NoRightsToPerformAction"].Value);
            }

            return Ok(Localizer["TaskQueueItemStopWasInitiated"].ToString());
        }

        [PermissionAuthorize(PermissionEnum.WorkItemsEdit)]
        [HttpPost]
        public async Task<IActionResult> SoftStopWorkItem(long id)
        {
            // Audited with the same ManualStopWorkItem action as a hard stop, so only the comment
            // text tells the two apart in the audit log.
            await AuditService.AddAuditRecord(_currentUser.Login, LoggableAction.ManualStopWorkItem, Section, id.ToString(), "WorkItem soft stop was initiated (manually)");

            try
            {
                await CheckWorkItemPermissionAsync(id, PermissionEnum.WorkItemsEdit);
                await _workService.SoftStopWorkItemAsync(id);
            }
            catch (TaskHistoryNotFoundException ex)
            {
                return NotFound(string.Format(Localizer["TaskHistoryNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (TaskQueueItemNotFoundException ex)
            {
                return NotFound(string.Format(Localizer["TaskQueueItemNotFound"].Value, ex.TaskQueueItemId));
            }
            catch (NotAuthorizedException)
            {
                return StatusCode(StatusCodes.Status403Forbidden, Localizer["NoRightsToPerformAction"].Value);
            }

            return Ok(Localizer["TaskQueueItemSoftStopWasInitiated"].ToString());
        }

        private async Task CheckWorkItemPermissionAsync(long workItemId, PermissionEnum permission)
        {
            // Two lookups: the work item gives its WorkDefinitionId, and that definition gives the
            // AccessGroupId checked against the permission.
            var workItem = await _workItemsListService.GetByIdAsync(workItemId);
            var workDefinition = await _workDefinitionListService.GetDefinitionByIdAsync(workItem.WorkDefinitionId);

            // A failed check is reported by exception rather than a return value, so the calling
            // actions handle it in their NotAuthorizedException catch and reply 403.
            bool isAccessible = await _currentUser.CheckAccessGroupAsync(workDefinition.AccessGroupId, permission);
            if (!isAccessible)
            {
                throw new NotAuthorizedException();
            }
        }
    }
