/*
 * Serves the pages and JSON endpoints for the items of one data queue: listing them with filters
 * and statistics, exporting them to CSV, cancelling and cloning single items through forms or
 * batches through JSON, and reading items and their attachment files. Every action is gated by a
 * permission attribute. Actions that change an item also check the caller's rights on that item's
 * own queue through the base class before calling the service. Batch actions load and authorize
 * every requested item first and only then act, so one unauthorized item stops the batch before
 * anything changes.
 */
using System.Text.Json;
using AutoMapper;
using Master.ApiModels;
using Master.Extensions;
using Master.Filters;
using Master.Models.Data.Request;
using Master.Models.Data.Response;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels.DataQueueItems;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Specifications;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.JsonConverters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Controllers
{
    /// <summary>
    /// Authorize requires a signed-in user for every action, and each action's PermissionAuthorize
    /// adds a specific permission on top. Exceptions that escape an action, such as those from the
    /// queue authorization checks, reach the type filter, which is built through dependency
    /// injection.
    /// </summary>
    [Authorize]
    [TypeFilter(typeof(CommonExceptionFilter<QueueItemsController>))]
    public class QueueItemsController : AbstractTabulatorController, IPresentationController
    {
        private readonly IDataQueueItemsService _dataQueueItemsService;
        private readonly IDataQueueListService _dataQueueListService;
        private readonly IAuditService _auditService;
        private readonly IStringLocalizer<QueueItemsController> _localizer;
        private readonly ILogger<QueueItemsController> _logger;
        /// <summary>
        /// Builds the queue details URL that the cancel and clone form posts redirect to.
        /// </summary>
        private readonly RedirectPaths _redirectPaths;
        private readonly IQueueItemAttachmentFileService _queueItemAttachmentFileService;
        private readonly IDataQueueStatisticsService _dataQueueStatisticsService;
        private readonly IFeatureManager _featureManager;

        /// <summary>
        /// Passed as the section when CancelItems writes audit records directly through the audit
        /// service.
        /// </summary>
        protected override Sections Section => Sections.QueueItems;
        /// <summary>
        /// Compared with the ControllerName stored in the FilterSet cookie, so filters saved by
        /// another list page are not applied here; it also prefixes the view model's
        /// ControllerName.
        /// </summary>
        protected override string ControllerName => "QueueItems";

        /// <summary>
        /// Most dependencies go to the base class. The localizer and audit service are also kept
        /// here because this class uses them directly for messages and batch audit records.
        /// </summary>
        public QueueItemsController(IDataQueueItemsService dataQueueItemsService,
            IDataQueueListService dataQueueListService,
            IAuditService auditService,
            ISettingsService settingsService, IStringLocalizer<QueueItemsController> localizer,
            IStringLocalizer<Shared.SharedResource> sharedLocalizer, ILogger<QueueItemsController> logger,
            RedirectPaths redirectPaths, IMasterUser user,
            IQueueItemAttachmentFileService queueItemAttachmentFileService, IMapper mapper,
            IAccessGroupsService accessGroupsService,
            IAuthorizationService authorizationService, IDataQueueStatisticsService dataQueueStatisticsService,
            IFeatureManager featureManager)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService, authorizationService)
        {
            _dataQueueItemsService = dataQueueItemsService;
            _dataQueueListService = dataQueueListService;
            _auditService = auditService;
            _localizer = localizer;
            _logger = logger;
            _redirectPaths = redirectPaths;
            _queueItemAttachmentFileService = queueItemAttachmentFileService;
            _dataQueueStatisticsService = dataQueueStatisticsService;
            _featureManager = featureManager;
        }

        [PermissionAuthorize(PermissionEnum.QueueItemsList)]
        public async Task<IActionResult> Index(int? id)
        {
            // A missing id gives 404 before any audit record is written or any lookup is made.
            if (id is null)
            {
                return NotFound();
            }

            // Written for any non-null id before the queue is looked up, so requests for ids with
            // no queue are recorded as well.
            await AddAuditRecord(LoggableAction.Read, id, "Queues details");

            var dataQueue = await _dataQueueListService.GetByIdAsync(id.Value);
            if (dataQueue == null)
            {
                return NotFound();
            }

            ViewBag.QueueId = id;
            ViewData["QueueName"] = dataQueue.Name;
            var requestSettings = HttpContext.GetRequestSettings();
            // The view reads this key as spelled here, so both must change together.
            ViewData["RequestSetings"] = requestSettings;

            // A missing cookie becomes an empty string, which skips deserialization below and
            // keeps the default FilterSet.
            var filtersCookie = HttpContext.Request.Cookies["FilterSet"] ?? string.Empty;
            // when js sends some values as a string eg: Id = "0" - it will trow exception when deserialize filters, because necessary objects is integer. It fixes sending string because filters will be with default values 
            filtersCookie = filtersCookie.Replace("\"Id\":\"\"", "\"Id\":0").Replace("\"Id\":\"0\"", "\"Id\":0").Replace("\"Id\":null", "\"Id\":0", StringComparison.OrdinalIgnoreCase);

            // A copy of the default options, so adding the converter does not change the shared
            // default instance; the converter lets numeric fields arrive as JSON strings.
            var serializerOptions = new JsonSerializerOptions(JsonSerializerOptions.Default);
            serializerOptions.Converters.Add(new StringToNumberConverter());

            var filterSet = new FilterSet();
            // Malformed JSON in the FilterSet cookie is ignored and the default filter is kept.
            try
            {
                // If deserialization returns null for a literal JSON null, filterSet becomes null;
                // the null-conditional reads below cope with that and yield no filters.
                filterSet = !String.IsNullOrEmpty(filtersCookie) ? JsonSerializer.Deserialize<FilterSet>(filtersCookie, serializerOptions) : new();
            }
            catch (JsonException)
            {
            }
            // Example: a cookie saved by a page whose ControllerName is not "QueueItems" is
            // replaced by an empty FilterSet, so its filters never leak onto this page.
            var fwss = filterSet.ControllerName == ControllerName ? filterSet : new FilterSet();

            // Cancel and clone buttons are disabled per queue, based on the queue's access group
            // and the matching permission, not only on the action attributes.
            var viewModel = new DataQueueItemIndexViewModel()
            {
                ControllerName = $"{ControllerName}/{id}",
                IsDisabledCancelButton = await IsDisableEditViewModelAsync(dataQueue.AccessGroupId, PermissionEnum.CancelQueueItem),
                IsDisabledCloneButton = await IsDisableEditViewModelAsync(dataQueue.AccessGroupId, PermissionEnum.CloneQueueItem)
            };


            // Statistics
            var periodString = fwss?.FilterSetFastItems?.FirstOrDefault(f => f.Name == "period-list")?.Value;
            // A missing fast filter or a value that is not a Period name gives null. The
            // statistics service then receives no period instead of a default member.
            var period = Enum.TryParse<Period>(periodString, out var setPeriod) ? setPeriod : default(Period?);
            viewModel.Statistics = await _dataQueueStatisticsService.GetStatisticsByDataQueueAsync(id.Value, period);

            // Saved filter sets are always an empty list on this page; only the cookie's filters
            // and fast filters are passed on.
            ViewData["filterSets"] = new List<FilterSet>();
            ViewData["filters"] = fwss?.FilterSetItems;
            ViewData["fastFilters"] = fwss?.FilterSetFastItems;
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.QueueItemsList)]
        [HttpPost]
        public async Task<DataQueueDetailsListResponse> List(DataQueueDetailsListRequest request, int dataQueueId)
        {

            // The queue id from the route or query always overwrites any DataQueueId in the posted
            // filters, so a client cannot list another queue's items through the filter body.
            request.FiltersSet.DataQueueId = dataQueueId;
            // Skip and Take drive paging; Size is echoed back in the response for the tabulator's
            // page count.
            var result = await _dataQueueItemsService.ListAsync(request.FiltersSet,
                request.Sorters, request.Skip, request.Take);

            // Fix for validation contollers that throw error when returning List<DataQueueDetails>
            return new DataQueueDetailsListResponse(result.Items, result.Total, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.QueueItemsList)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(DataQueueDetailsListRequest request, int dataQueueId, CancellationToken cancellationToken)
        {
            // The audit record carries no entity id because the export spans every item that
            // matches the filters.
            await AddAuditRecord(LoggableAction.Read, null, "TaskQueuesItems - export to CSV", "");

            request.FiltersSet.DataQueueId = dataQueueId;
            // The row cap comes from the base class, which reads the settings; the stream below
            // stops after that many rows.
            var rowsLimit = await GetEffectiveCsvExportLimitAsync();

            // Headers are appended before streaming starts because they cannot be changed once the
            // body has begun.
            Response.Headers.Append("Content-Disposition", "attachment; filename=task-queue-items.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Each lambda yields one CSV column in this fixed order, so adding or reordering a
            // column means changing this list. Nullable values become empty strings rather than
            // text, and Priority is localized by its enum name.
            await StreamCsvResponseAsync(
                _dataQueueItemsService.StreamAsync(request.FiltersSet, request.Sorters),
                cancellationToken,
                rowsLimit,
                i => i.Id.ToString(),
                i => i.Status.ToString(),
                i => _localizer.GetString(i.Priority.ToString()),
                i => i.CurrentRetryAmount is null ? "" : i.CurrentRetryAmount.ToString()!,
                i => i.DeadlineTime is null ? "" : i.DeadlineTime.Value.ToString(),
                i => i.PostponeTime is null ? "" : i.PostponeTime.Value.ToString(),
                i => i.CreationTime.ToString(),
                i => i.UpdateTime.ToString(),
                i => i.ProcessEndTime is null ? "" : i.ProcessEndTime.Value.ToString(),
                i => i.Comment,
                i => i.Reference,
                i => i.ErrorType is null ? "" : i.ErrorType.ToString()!,
                i => i.ErrorMessage,
                i => i.InputData,
                i => i.Data,
                i => i.Table);

            // The body has already been written by the streaming call, so returning a result with
            // content here would conflict with it.
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.CancelQueueItem)]
        [HttpGet]
        public async Task<IActionResult> CancelItem([FromQuery] int? queueItemId)
        {
            if (queueItemId is null)
            {
                return NotFound();
            }

            // The item is loaded before authorization because the permission check needs its
            // parent queue.
            var queueItem = await _dataQueueItemsService.GetQueueItemAsync(queueItemId.Value);

            if (queueItem is null)
            {
                return NotFound();
            }
            // Throws when the user lacks the cancel permission on this queue's access group; the
            // class-level exception filter handles it.
            await ThrowExceptionIfAuthorizationIsfailed(queueItem.Queue, PermissionEnum.CancelQueueItem);

            ViewData["RequestSetings"] = this.HttpContext.GetRequestSettings();

            // The mapped form model carries the item id and its DataQueueId, which the POST uses
            // to redirect back to the queue.
            var viewModel = Mapper.Map<DataQueueItemViewModelCancel>(queueItem);

            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.CancelQueueItem)]
        [HttpPost]
        public async Task<IActionResult> CancelItem([FromForm] DataQueueItemViewModelCancel queueItem)
        {
            if (queueItem == null)
            {
                return NotFound();
            }
            // The item is reloaded from the store so authorization uses the queue it actually
            // belongs to, not data posted with the form.
            var item = await _dataQueueItemsService.GetQueueItemAsync(queueItem.Id);
            await ThrowExceptionIfAuthorizationIsfailed(item.Queue, PermissionEnum.CancelQueueItem);
            try
            {
                await AddAuditRecord(LoggableAction.DataQueueItemCancelled, queueItem.Id, "DataQueue item cancelled");
                await _dataQueueItemsService.CancelQueueItem(queueItem.Id, "");
                return Redirect(_redirectPaths.QUEUE_DETAILS_PATH(queueItem.DataQueueId));
            }
            catch (QueueItemStatusException)
            {
                // A status that does not allow cancelling re-renders the form with a localized
                // message instead of failing the request.
                ModelState.AddModelError("", _localizer["InvalidState"]);
                return View(queueItem);
            }
            catch (Exception exception)
            {
                // Other failures are logged at Information level and rethrown to the exception
                // filter, so nothing is swallowed here.
                _logger.Log(LogLevel.Information, exception.ToString());
                throw;
            }
        }

        [PermissionAuthorize(PermissionEnum.CancelQueueItem)]
        [HttpPost]
        public async Task<IActionResult> CancelItems([FromBody] DataQueueItemCancelRequest[] queueItems)
        {
            // The capacity matches the request, and responses come back in request order, one
            // entry per requested id.
            var responses = new List<DataQueueItemOperationResponse>(queueItems.Length);
            // First pass: authorize every item before any is cancelled, so a failure leaves the
            // whole batch untouched.
            foreach (var requestedItem in queueItems)
            {
                var item = await _dataQueueItemsService.GetQueueItemAsync(requestedItem.Id);
                await ThrowExceptionIfAuthorizationIsfailed(item.Queue, PermissionEnum.CancelQueueItem);
            }
            foreach (var queueItem in queueItems)
            {
                // The flag comes from the request body, not from the loaded item; items marked as
                // not cancellable are reported as failed and skipped.
                if (!queueItem.IsCanBeCanceled)
                {
                    responses.Add(new DataQueueItemOperationResponse()
                    {
                        Id = queueItem.Id,
                        OperationSucceeded = false
                    });
                    continue;
                }

                try
                {
                    await _auditService.AddAuditRecord(User.Identity!.Name!, LoggableAction.DataQueueItemCancelled, Section, queueItem.Id.ToString(),
                        "DataQueue item cancelled");
                    // The success entry is added before the cancel call. If that call throws, the
                    // exception is rethrown below, so no partial response list is returned.
                    responses.Add(new DataQueueItemOperationResponse()
                    {
                        Id = queueItem.Id,
                        OperationSucceeded = true
                    });
                    await _dataQueueItemsService.CancelQueueItem(queueItem.Id, "");
                }
                catch (Exception exception)
                {
                    // Unlike PrepareCancelItems, any failure here aborts the remaining items and
                    // fails the whole request.
                    _logger.Log(LogLevel.Information, exception.ToString());
                    throw;
                }
            }

            return Ok(responses);
        }

        [PermissionAuthorize(PermissionEnum.CloneQueueItem)]
        [HttpGet]
        public async Task<IActionResult> CloneItem([FromQuery] long? queueItemId)
        {
            // A missing id and an unknown item both end in the same 404.
            var queueItem = queueItemId.HasValue ? await _dataQueueItemsService.GetQueueItemAsync(queueItemId.Value) : null;

            if (queueItem is null)
            {
                return NotFound();
            }
            await ThrowExceptionIfAuthorizationIsfailed(queueItem.Queue, PermissionEnum.CloneQueueItem);
            await AddAuditRecord(LoggableAction.DataQueueItemCloned, queueItem.Id, "DataQueue item clone");
            var clonedQueueItem = Mapper.Map<DataQueueItemViewModelClone>(queueItem);
            // A clone always starts as New here, whatever the source item's status was.
            clonedQueueItem.Status = QueueItemStatus.New;
            var timeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
            // Stored times are shifted by the client's time-zone offset for display; the POST
            // applies ToUtcTime with the same offset before saving.
            clonedQueueItem.PostponeDate = clonedQueueItem.PostponeDate?.ToClientTime(timeZoneOffset);
            clonedQueueItem.DeadlineDate = clonedQueueItem.DeadlineDate?.ToClientTime(timeZoneOffset);

            // Fills the status drop-down only when the feature flag is on.
            await AddStatusSelectOptionsAsync();
            return View(clonedQueueItem);
        }

        [PermissionAuthorize(PermissionEnum.CloneQueueItem)]
        [HttpPost]
        public async Task<IActionResult> CloneItem([FromForm] DataQueueItemViewModelClone queueItem)
        {
            // Called before validation so every re-rendered form, valid or not, has the status
            // options.
            await AddStatusSelectOptionsAsync();
            if (!ModelState.IsValid)
            {
                return View(queueItem);
            }
            // Authorization uses the stored source item's queue, not the DataQueueId posted in the
            // form.
            var originalQueueItem = await _dataQueueItemsService.GetQueueItemAsync(queueItem.Id);
            // This check is outside the try block, so its exception reaches the exception filter
            // instead of becoming a form error.
            await ThrowExceptionIfAuthorizationIsfailed(originalQueueItem.Queue, PermissionEnum.CloneQueueItem);
            try
            {
                var timeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
                // Converts the client-local dates entered in the form back to UTC with the same
                // offset used when the GET rendered them.
                queueItem.PostponeDate = queueItem.PostponeDate?.ToUtcTime(timeZoneOffset);
                queueItem.DeadlineDate = queueItem.DeadlineDate?.ToUtcTime(timeZoneOffset);

                var modelQueue = Mapper.Map<DataQueueItemModelClone>(queueItem);
                // This overload takes the mapped form model, whereas the batch CloneItems passes
                // only an item id.
                await _dataQueueItemsService.CloneQueueItemAsync(modelQueue);
            }
            catch (DataQueueItemReferenceIsNotUniqueException)
            {
                // A duplicate reference gets a specific localized message so the user can edit the
                // reference and post again.
                ModelState.AddModelError("", _localizer["ReferenceIsNotUnique"]);
                return View(queueItem);
            }
            catch (Exception)
            {
                // Every other failure is turned into a generic form error and is neither logged
                // nor rethrown.
                ModelState.AddModelError("", _localizer["ErrorMessage"]);
                return View(queueItem);
            }

            return Redirect(_redirectPaths.QUEUE_DETAILS_PATH(queueItem.DataQueueId));
        }

        [PermissionAuthorize(PermissionEnum.CloneQueueItem)]
        [HttpPost]
        public async Task<List<DataQueueItemCloneResponse>> PrepareCloneItems([FromBody] DataQueueItemCloneRequest[] cloneRequests)
        {
            // Authorizes all source items before preparing any, so one unauthorized id fails the
            // request before any work is done.
            foreach (var requestedItem in cloneRequests)
            {
                var item = await _dataQueueItemsService.GetQueueItemAsync(requestedItem.Id);
                await ThrowExceptionIfAuthorizationIsfailed(item.Queue, PermissionEnum.CloneQueueItem);
            }
            var responses = new List<DataQueueItemCloneResponse>(cloneRequests.Length);
            foreach (var request in cloneRequests)
            {
                try
                {
                    // Only the two expected domain exceptions below become per-item failures; any
                    // other exception ends the loop and fails the request.
                    await _dataQueueItemsService.PrepareCloneQueueItemAsync(request.Id);
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = true });
                }
                catch (DataQueueItemReferenceIsNotUniqueException e)
                {
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = false, ErrorMessage = e.Message });
                }
                catch (DataQueueItemStatusIsNotCloneableException e)
                {
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = false, ErrorMessage = e.Message });
                }
            }

            return responses;
        }

        [PermissionAuthorize(PermissionEnum.CancelQueueItem)]
        [HttpPost]
        public async Task<IActionResult> PrepareCancelItems([FromBody] DataQueueItemCancelRequest[] queueItems)
        {
            // Reuses the clone response type for cancel results so the client handles both batch
            // previews alike.
            var responses = new List<DataQueueItemCloneResponse>(queueItems.Length);
            foreach (var requestedItem in queueItems)
            {
                var item = await _dataQueueItemsService.GetQueueItemAsync(requestedItem.Id);
                await ThrowExceptionIfAuthorizationIsfailed(item.Queue, PermissionEnum.CancelQueueItem);
            }
            foreach (var queueItem in queueItems)
            {
                // Items flagged as not cancellable get the localized status message and no service
                // call.
                if (!queueItem.IsCanBeCanceled)
                {
                    responses.Add(new DataQueueItemCloneResponse()
                    {
                        Id = queueItem.Id,
                        OperationSucceeded = false,
                        ErrorMessage = _localizer["CannotBeCanceledInCurrentStatus"]
                    });
                    continue;
                }

                try
                {
                    // Prepares only; no audit record is written here, unlike CancelItems.
                    await _dataQueueItemsService.PrepareCancelQueueItemAsync(queueItem.Id);
                    responses.Add(new DataQueueItemCloneResponse()
                    {
                        Id = queueItem.Id,
                        OperationSucceeded = true
                    });
                }
                catch (Exception exception)
                {
                    _logger.Log(LogLevel.Information, exception.ToString());
                    responses.Add(new DataQueueItemCloneResponse()
                    {
                        Id = queueItem.Id,
                        OperationSucceeded = false,
                        ErrorMessage = exception.Message
                    });
                }
            }

            return Ok(responses);
        }

        [PermissionAuthorize(PermissionEnum.CloneQueueItem)]
        [HttpPost]
        public async Task<List<DataQueueItemCloneResponse>> CloneItems([FromBody] DataQueueItemCloneRequest[] cloneRequests)
        {
            // Same two-pass pattern as PrepareCloneItems: authorize every source item, then clone.
            foreach (var requestedItem in cloneRequests)
            {
                var item = await _dataQueueItemsService.GetQueueItemAsync(requestedItem.Id);
                await ThrowExceptionIfAuthorizationIsfailed(item.Queue, PermissionEnum.CloneQueueItem);
            }
            var responses = new List<DataQueueItemCloneResponse>(cloneRequests.Length);
            foreach (var request in cloneRequests)
            {
                try
                {
                    // Clones by id alone; a failed item does not stop the items after it when the
                    // failure is one of the two expected exceptions.
                    await _dataQueueItemsService.CloneQueueItemAsync(request.Id);
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = true });
                }
                catch (DataQueueItemReferenceIsNotUniqueException e)
                {
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = false, ErrorMessage = e.Message });
                }
                catch (DataQueueItemStatusIsNotCloneableException e)
                {
                    responses.Add(new DataQueueItemCloneResponse { Id = request.Id, OperationSucceeded = false, ErrorMessage = e.Message });
                }
            }
            return responses;
        }

        [PermissionAuthorize(PermissionEnum.QueueItemsList)]
        [HttpGet]
        public async Task<DataQueueItemViewModel> GetQueueItem(int id)
        {
            // The item is loaded together with its attachment data, and the mapped view model is
            // returned as JSON for the details panel.
            var item = await _dataQueueItemsService.GetItemWithAttachmentAsync(id);
            var viewModel = Mapper.Map<DataQueueItemViewModel>(item);
            return viewModel;
        }

        [PermissionAuthorize(PermissionEnum.QueueItemsList)]
        [HttpGet]
        public async Task<ActionResult> DownloadAttachmentFile
        (
            [FromQuery] int queueItemId,
            [FromQuery] int attachmentFileId
        )
        {
            try
            {
                // Returns both the attachment metadata and an open content stream; the File result
                // below writes the stream out and then disposes it.
                var (queueItemAttachmentFile, stream) = await _queueItemAttachmentFileService.DownloadAttachmentFileAsync(queueItemId, attachmentFileId);

                // Content type and download name are chosen per file type, so a new file type
                // needs its settings entry.
                var fileTypeSettings = FileTypeSettingsProvider.Get(queueItemAttachmentFile.FileType);
                var fileName = fileTypeSettings.GetFileName(queueItemAttachmentFile);

                return File(stream, fileTypeSettings.ContentType, fileName);
            }
            catch
            {
                return Problem();
            }
        }

        /// <summary>
        /// Adds select items
        /// </summary>
        private async Task AddStatusSelectOptionsAsync()
        {
            // With the flag off, ViewBag.CloningStatus is never set, so the view receives no
            // status options.
            var flagOn = await _featureManager.IsEnabledAsync("UseNewMethodForCloningDataQueueItem");
            if (!flagOn)
            {
                return;
            }
            // Value and text are both the enum names; New is preselected by the third argument,
            // and Postponed is the only other choice offered.
            ViewBag.CloningStatus = new List<SelectListItem>
            {
                new (QueueItemStatus.New.ToString(), QueueItemStatus.New.ToString(), true),
                new (QueueItemStatus.Postponed.ToString(), QueueItemStatus.Postponed.ToString())
            };
        }
    }
}
