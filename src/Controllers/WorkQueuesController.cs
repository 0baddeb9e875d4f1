/*
 * Serves the web pages and endpoints for work queues: an index page, a paged list endpoint, a
 * streamed CSV export, and GET/POST pairs for create, edit and delete. Each POST handler follows
 * the same path. It runs the FluentValidation validator and adds its errors to ModelState, maps
 * the view model to a business model with AutoMapper, and calls IWorkQueuesService. It then writes
 * an audit record and redirects to Index. When a POST fails, the dropdown lists and ViewData flags
 * are filled again before the form is shown, because these are not posted back. Each action is
 * gated by a PermissionAuthorize attribute for its operation.
 */
using AutoMapper;
using FluentValidation;
using Master.Filters;
using Master.Models.WorkQueue.Request;
using Master.Models.WorkQueue.Response;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using Master.Shared;

namespace Master.Controllers
{  
    /// <summary>
    /// Exceptions that actions rethrow, such as ConcurrentUpdateException from Edit and
    /// NotAuthorizedException from Delete, leave the action and reach this filter.
    /// </summary>
    [TypeFilter(typeof(CommonExceptionFilter<WorkQueuesController>))]
    public class WorkQueuesController : AbstractTabulatorController
    {
        private readonly IWorkQueuesService _workQueuesService;
        private readonly IAccessGroupsService _accessGroupsService;
        private readonly ICompetitiveLicenseManager _competitiveLicenseManager;

        /// <summary>
        /// One validator for the base view model; Create and Edit both pass their derived view
        /// models to it, so the same rules apply to both forms.
        /// </summary>
        private readonly IValidator<ViewModels.WorkQueues.WorkQueueViewModel> _editValidator;
        private readonly ILogger<WorkQueuesController> _logger;

        protected override Sections Section => Sections.WorkerQueues;
        protected override string ControllerName => "WorkQueues";

        public WorkQueuesController(IWorkQueuesService workQueuesService, IStringLocalizer<WorkQueuesController> localizer, IStringLocalizer<SharedResource> sharedLocalizer, IAuditService auditService, ISettingsService settingsService, IAccessGroupsService accessGroupsServie, ICompetitiveLicenseManager competitiveLicenseManager, IValidator<ViewModels.WorkQueues.WorkQueueViewModel> editValidator, IMapper mapper, IMasterUser user, ILogger<WorkQueuesController> logger) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsServie)
        {
            _workQueuesService = workQueuesService;
            _accessGroupsService = accessGroupsServie;
            _competitiveLicenseManager = competitiveLicenseManager;
            _editValidator = editValidator;
            _logger = logger;
        }

        [PermissionAuthorize(PermissionEnum.ListWorkQueues)]
        public async Task<IActionResult> Index()
        {
            // The read is audited on every visit to the page, before any data is prepared.
            await AddAuditRecord(LoggableAction.Read);

            RequestSettings filters = HttpContext.GetRequestSettings();

            // PrepareVM gets an empty sequence, so this page carries no rows itself; List returns
            // the row data separately.
            IndexViewModel<ViewModels.WorkQueues.WorkQueueViewModel> model = PrepareVM(new List<ViewModels.WorkQueues.WorkQueueViewModel>().AsQueryable());

            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.ListWorkQueues)]
        [HttpPost]
        public async Task<WorkQueueResponse> List(WorkQueueRequest request, [FromQuery] long? workQueueId)
        {
            // The query-string id always overwrites whatever WorkQueueId the posted filters held,
            // so a missing id sets the filter to null.
            request.FiltersSet.WorkQueueId = workQueueId;
            // Paging comes from the request's Skip and Take; sorting and filtering are passed
            // through unchanged to the service.
            var workQueues = await _workQueuesService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            
            // request.Size goes back with the rows so the response can report the page size that
            // was asked for.
            return new WorkQueueResponse(workQueues, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.ListWorkQueues)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(WorkQueueRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.Read, comment: "WorkQueues - export to CSV");

            // This limit is passed to the streaming helper below, which caps how many rows are
            // written.
            var maxLimit = await GetEffectiveCsvExportLimitAsync();

            // Headers are set before streaming starts, because they can no longer be changed once
            // the body has begun to be written.
            Response.Headers.Append("Content-Disposition", "attachment; filename=WorkQueues.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Each selector yields one CSV column, in this order. Line endings are removed from
            // descriptions so that each queue stays on one line. Licence names are joined with
            // commas. The state column combines localized labels with both counts. Dates use the
            // invariant culture in day.month.year form, and a null ModifiedOn becomes an empty
            // cell.
            await StreamCsvResponseAsync(_workQueuesService.StreamAsync(request.FiltersSet, request.Sorters), cancellationToken, maxLimit,
                w => w.WorkQueueName,
                w => w.WorkQueueDescription?.ReplaceLineEndings("") ?? string.Empty,
                w => w.WorkQueueType.ToString(),
                w => string.Join(",", w.LicenseNames),
                w => w.AccessGroup?.Name ?? string.Empty,
                w => $"{Localizer["NewElementsCount"]}: {w.State.NewElementsCount}, " +
                     $"{Localizer["ProcessingElementsCount"]}: {w.State.ProcessingElementsCount}",
                w => w.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                w => w.ModifiedOn != null ? w.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

            // The body has already been written by the streaming call, so an empty result stops
            // MVC from writing anything more.
            return new EmptyResult();
        }

        

        [PermissionAuthorize(PermissionEnum.CreateWorkQueue)]
        public async Task<IActionResult> Create()
        {
            // A new form only needs its dropdown sources: the access groups the user may choose
            // and the currently valid robot licences.
            var model = new ViewModels.WorkQueues.WorkQueueViewModelCreate
            {
                AccessGroupsList = await GetAvailableAccessGroupsAsync(),
                RobotLicensesSelectList = await GetRobotLicensesAsync()
            };
            // The view reads this flag to decide whether the access-group choice is offered, here
            // judged against the create permission.
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateWorkQueue);
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.CreateWorkQueue)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(ViewModels.WorkQueues.WorkQueueViewModelCreate model)
        {
            var validationResult = await _editValidator.ValidateAsync(model);
            // Validator errors are merged into ModelState, so the IsValid check below fails on
            // either model-binding errors or validator errors.
            if (!validationResult.IsValid) {
                validationResult.Errors.ForEach(p => this.ModelState.AddModelError(p.PropertyName, p.ErrorMessage));
            }

            if (ModelState.IsValid)
            {
                WorkQueueModelNew newWorkQueue = Mapper.Map<WorkQueueModelNew>(model);

                var id = await _workQueuesService.CreateAsync(newWorkQueue);
                // The audit record uses the id returned by the service and the name from the
                // mapped model.
                await AddAuditRecord(LoggableAction.Create, id, null, changedObjectName: newWorkQueue.Name);
                return RedirectToAction(nameof(Index));
            }
            // Only reached on invalid input; the lists are rebuilt because a posted form does not
            // carry them.
            model.AccessGroupsList = await GetAvailableAccessGroupsAsync();
            model.RobotLicensesSelectList = await GetRobotLicensesAsync();
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateWorkQueue);
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.ListWorkQueues)]
        public async Task<IActionResult> Edit(int id)
        {
            WorkQueueModel? workQueue = await _workQueuesService.GetAsync(id);
            // A queue of type OcrWorker is answered with 404 just like a missing one, so it cannot
            // be opened in this form.
            if (workQueue == null || workQueue.Type == WorkQueueType.OcrWorker)
            {
                return NotFound();
            }

            ViewModels.WorkQueues.WorkQueueViewModelEdit workQueueInput = Mapper.Map<ViewModels.WorkQueues.WorkQueueViewModelEdit>(workQueue);

            workQueueInput.AccessGroupsList = await GetAvailableAccessGroupsAsync();
            workQueueInput.RobotLicensesSelectList = await GetRobotLicensesAsync();

            // The page itself only needs the list permission. Whether the form is disabled is
            // worked out from the queue's access group and the edit permission.
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(workQueue.AccessGroupId, PermissionEnum.EditWorkQueue);
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.ListWorkQueues);

            // Opening the edit form is audited as a read, with the queue's name.
            await AddAuditRecord(LoggableAction.Read, workQueue.Id, $"Task queue \"{workQueue.Name}\" was read", workQueue.Name);
            return View(workQueueInput);
        }

        [PermissionAuthorize(PermissionEnum.EditWorkQueue)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(ViewModels.WorkQueues.WorkQueueViewModelEdit model)
        {
            var validationResult = await _editValidator.ValidateAsync(model);
            if (!validationResult.IsValid) {
                validationResult.Errors.ForEach(p => this.ModelState.AddModelError(p.PropertyName, p.ErrorMessage)); 
            }
            // The try block covers only the mapping, update and audit steps. Redisplaying the form
            // after a validation failure happens outside it.
            if (ModelState.IsValid)
            {
                try
                {
                    WorkQueueModelEdit updatedWorkQueue = Mapper.Map<WorkQueueModelEdit>(model);

                    await _workQueuesService.UpdateAsync(updatedWorkQueue);
                    await AddAuditRecord(LoggableAction.Update, model.Id, comment: "Modified successfully", changedObjectName: updatedWorkQueue.Name);
                    return RedirectToAction(nameof(Index));
                }
                catch (ConcurrentUpdateException e)
                {
                    // A concurrent update is logged and audited with the exception message, then
                    // rethrown so the controller's exception filter handles the response.
                    _logger.LogError(e, "Attempt to edit queue has failed");
                    await AddAuditRecord(LoggableAction.Update, model.Id, comment: e.Message, changedObjectName: model.Name);
                    throw;
                }
            }
            model.AccessGroupsList = await GetAvailableAccessGroupsAsync();
            model.RobotLicensesSelectList = await GetRobotLicensesAsync();
            // The stored queue is loaded again so the disabled state is computed from its saved
            // access group, not from the posted data.
            WorkQueueModel workQueue = await _workQueuesService.GetAsync(model.Id);
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(workQueue.AccessGroupId, PermissionEnum.EditWorkQueue);
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.EditWorkQueue);
            // A failed validation is also audited as an update, with the collected ModelState
            // errors as the comment.
            await AddAuditRecord(LoggableAction.Update, model.Id, comment: GetModelStateErrors(), changedObjectName: model.Name);
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.DeleteWorkQueue)]
        public async Task<IActionResult> Delete(int id)
        {
            // The GET confirmation page returns 404 for an unknown id; unlike Edit, it does not
            // exclude any queue type.
            WorkQueueModel? workQueue_ = await _workQueuesService.GetAsync(id);
            if (workQueue_ == null)
            {
                return NotFound();
            }

            var workQueue = Mapper.Map<ViewModels.WorkQueues.WorkQueueViewModelDelete>(workQueue_);
            
            return View(workQueue);
        }

        [PermissionAuthorize(PermissionEnum.DeleteWorkQueue)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(ViewModels.WorkQueues.WorkQueueViewModelDelete model)
        {
            try
            {
                await _workQueuesService.DeleteAsync(model.Id);
                await AddAuditRecord(LoggableAction.Delete, model.Id, comment: "Deleted successfully", changedObjectName: model.Name);
                return RedirectToAction(nameof(Index));
            }
            catch (ReferencesFoundException e)
            {
                var workQueue_ = await _workQueuesService.GetAsync(model.Id);
                // When references block the delete, the model is rebuilt from the stored queue
                // rather than from the posted form before the page is shown again.
                model = Mapper.Map<ViewModels.WorkQueues.WorkQueueViewModelDelete>(workQueue_);
                // Only the references of type Queue are handed to the view to explain why the
                // delete was refused.
                ViewBag.References = e.References[EVVIVIO.Master.Common.Enums.ReferenceType.Queue];
                return View(model);
                
            }
            catch(NotAuthorizedException)
            {
                // Rethrown on purpose so the general catch below does not swallow authorization
                // failures.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and audited with its message. Control then falls
                // through to the redirect below, so the user is sent to Index without an error
                // page.
                _logger.LogError(e, "Attempt to delete queue has failed");
                await AddAuditRecord(LoggableAction.Delete, model.Id, comment: e.Message, changedObjectName: model.Name);
            }

            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Builds the licence dropdown from the valid robot licences. Each option's value is the
        /// licence Id. Its text is the Name, or the LicenseUid when the Name is null or empty, so a
        /// licence without a name still shows a label.
        /// </summary>
        private async Task<SelectList> GetRobotLicensesAsync() {
            var robotLicenses = await _competitiveLicenseManager.GetValidRobotLicensesAsync();

            var items = robotLicenses.Select(s => new
            {
                Id = s.Id,
                Name = !string.IsNullOrEmpty(s.Name) ? s.Name : s.LicenseUid
            }).ToArray();

            return new SelectList(items, "Id", "Name");
        }

    }
}
