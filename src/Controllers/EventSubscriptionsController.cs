/*
 * Serves the event subscription pages: a paged, filterable list with CSV export, a three-step htmx
 * wizard for creating a subscription, full-form editing, deletion and an active toggle. Create and
 * edit data is mapped with AutoMapper into service models and passed to the subscription service,
 * and an audit record is written for reads and changes. The wizard posts its whole form on every
 * move. WizardNavigate rebuilds the step model, validates the step being left with ValidateStep,
 * and refills through PopulateListsAsync only the dropdowns the next step shows. Smaller htmx
 * endpoints re-render one fieldset or the action parameter table from the posted form, so the
 * controller keeps no wizard state between requests.
 */
using AutoMapper;
using Master.Filters;
using Master.Models.EventHandling.Request;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.EventSubscriptions;
using Master.Pages.WorkDefinitions.Components;
using Master.Services.Extensions;
using Master.Services.Htmx;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Master.ViewModels.EventSubscription;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using System.Globalization;

namespace Master.Controllers
{
    /// <summary>
    /// Exceptions thrown by actions go to the shared exception filter, and the feature gate makes
    /// every action unavailable while the EventSubscriptions feature flag is off. Services the base
    /// class needs are passed to it through the primary constructor, and the remaining ones are
    /// captured in the readonly fields below.
    /// </summary>
    [TypeFilter(typeof(CommonExceptionFilter<EventSubscriptionsController>))]
    [FeatureGate("EventSubscriptions")]
    public class EventSubscriptionsController(
        IStringLocalizer<EventSubscriptionsController> localizer,
        IAuditService auditService,
        ISettingsService settingsService,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService,
        IEventSubscriptionService subscriptionService,
        ICustomEventTypeService eventTypeService,
        IEventSubscriptionListService eventSubscriptionListService,
        IWorkDefinitionHtmxDataService htmxDataService,
        IWorkflowListService workflowListService,
        IWorkDefinitionListService workDefinitionListService,
        IStringLocalizer<SharedResource> sharedLocalizer,
        IProjectService projectService,
        IEvvivioProjectService evvivioProjectService) : AbstractTabulatorController(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        /// <summary>
        /// Section and ControllerName identify this controller to the inherited list and audit
        /// helpers. ControllerName is also passed to the parameter table components when they are
        /// composed.
        /// </summary>
        protected override Sections Section => Sections.EventSubscriptions;
        protected override string ControllerName => "EventSubscriptions";
        /// <summary>
        /// Describes the three fields the list can be filtered on, with FullName as the field key.
        /// The getter builds a new list on every access, so display names follow the culture of the
        /// current request. HandlerType offers every name of EventHandlerTypes.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>
        {
            new FilterTypeDescription { DisplayName = sharedLocalizer["Name"], FullName = "Name", TypeName = "String" },
            new FilterTypeDescription { DisplayName = sharedLocalizer["EventSubscriptions_HandlerType"], FullName = "HandlerType", TypeName = "Enum", EnumNames = Enum.GetNames(typeof(EventHandlerTypes)) },
            new FilterTypeDescription { DisplayName = sharedLocalizer["AccessGroup"], FullName = "AccessGroup", TypeName = "Collection" },
        };

        private readonly IStringLocalizer<EventSubscriptionsController> _localizer = localizer;
        private readonly IAccessGroupsService _accessGroupsService = accessGroupsService;
        private readonly IEventSubscriptionService _subscriptionService = subscriptionService;
        private readonly IStringLocalizer<SharedResource> _sharedLocalizer = sharedLocalizer;
        private readonly ICustomEventTypeService _eventTypeService = eventTypeService;
        private readonly IEventSubscriptionListService _eventSubscriptionListService = eventSubscriptionListService;
        private readonly IWorkDefinitionHtmxDataService _htmxDataService = htmxDataService;
        private readonly IWorkflowListService _workflowListService = workflowListService;
        private readonly IWorkDefinitionListService _workDefinitionListService = workDefinitionListService;
        private readonly IProjectService _projectService = projectService;
        private readonly IEvvivioProjectService _evvivioProjectService = evvivioProjectService;

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_READ)]
        public async Task<IActionResult> Index()
        {
            // The model is prepared from an empty item set; list rows are served by the List
            // action. Users without update permission get ViewBag.IsDisabled set to true.
            var viewModel = PrepareVM<IndexViewModel>(new List<IndexViewModel>().AsQueryable());
            ViewBag.IsDisabled = !await _currentUser.HasPermissionAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_UPDATE);
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_READ)]
        [HttpPost]
        public async Task<IActionResult> List(EventSubscriptionListRequest request)
        {
            // Each list fetch is audited as a read before any data is loaded.
            await AddAuditRecord(LoggableAction.Read);
            var data = await _eventSubscriptionListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            // Paging uses Skip and Take, while last_page is derived from Size. For example, 45
            // matches with Size 20 give ceil(45 / 20.0) = 3 pages. A Size of 0 or less yields 1
            // instead of dividing by zero.
            return Ok(new
            {
                data = data.Items,
                last_page = request.Size > 0
                    ? (int)Math.Ceiling((double)data.Total / request.Size)
                    : 1,
                total_items = data.Total,
            });
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_READ)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(EventSubscriptionListRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.Read, comment: "Event Subscriptions - export to CSV");

            // The effective export limit is read before streaming starts and handed to the
            // streaming helper as maxCount.
            var maxCount = await GetEffectiveCsvExportLimitAsync();

            // Builds the observed-entity column. Event type WorkflowStateChangedMessage with
            // entity 12 and status name Completed gives the localized Workflow word followed by "
            // ID 12 - Completed". An unrecognised event type leaves the word empty, so the text
            // starts with " ID 12".
            var toObservableItemText = (EventSubscriptionListItem item) =>
            {
                var entityName = item.EventType switch
                {
                    "WorkStateChangedMessage" => _sharedLocalizer["Work"],
                    "WorkflowStateChangedMessage" => _sharedLocalizer["Workflow"],
                    "DataQueueStateChangedMessage" => _sharedLocalizer["DataQueue"],
                    _ => string.Empty
                };
                return $"{entityName} ID {item.ObservableEntityId} - {item.ObservableEntityStatusName}";
            };
            // Builds the handler column the same way. Handler StartWorkItem with entity 7 gives
            // the localized RunWork text followed by " ID 7". Any other handler type gives only "
            // ID 7".
            var toHandlerItemText = (EventSubscriptionListItem item) =>
            {
                var actionText = item.HandlerType switch
                {
                    "StartWorkflow" => _sharedLocalizer["RunWorkflow"],
                    "StartWorkItem" => _sharedLocalizer["RunWork"],
                    _ => string.Empty
                };
                return $"{actionText} ID {item.HandlerEntityId}";
            };

            // Headers are appended before streaming starts, because they can no longer be changed
            // once the response body has begun.
            Response.Headers.Append("Content-Disposition", "attachment; filename=workflows.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Each lambda yields one column, in this order: name, description, author, observed
            // entity, active flag, handler, access group, created time, modified time. Line breaks
            // are stripped from descriptions so a record stays on one line, and missing values
            // become empty strings. The flag is the literal True or False, and times use
            // dd.MM.yyyy HH:mm:ss with the invariant culture.
            await StreamCsvResponseAsync(
                _eventSubscriptionListService.StreamAsync(request.FiltersSet, request.Sorters),
                cancellationToken,
                maxCount,
                item => item.Name,
                item => item.Description?.ReplaceLineEndings("") ?? string.Empty,
                item => item.Author ?? string.Empty,
                item => toObservableItemText(item),
                item => item.IsActive ? "True" : "False",
                item => toHandlerItemText(item),
                item => item.AccessGroup,
                item => item.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                item => item.ModifiedOn?.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty
                );
            // The body has already been written by the stream, so an empty result keeps MVC from
            // writing anything further.
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE)]
        public async Task<IActionResult> Create()
        {
            await AddAuditRecord(LoggableAction.Read, comment: "Open create page");
            // A blank create form starts active, observing a work definition and starting a work
            // item, with the wizard on its first step. The access group list is fetched for the
            // default access group id of a new request.
            var viewModel = new EventSubscriptionCreateViewModel
            {
                Data = new EventSubscriptionCreateRequest { },
            };
            viewModel.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE, viewModel.Data.AccessGroupId);
            viewModel.Data.IsActive = true;
            viewModel.Data.ObservableEntityType = ObservableEntityTypes.WorkDefinition;
            viewModel.Data.HandlerType = EventHandlerActionTypes.StartWorkItem;
            viewModel.Wizard = BuildWizardModel();
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(EventSubscriptionCreateRequest model)
        {
            // When model binding or validation fails, the page is re-rendered with the posted data
            // and a wizard reset to step 0. The service call and the audit record are both
            // skipped.
            if (!ModelState.IsValid)
            {
                var viewModel = new EventSubscriptionCreateViewModel
                {
                    Data = model,
                    Wizard = BuildWizardModel(),
                };
                viewModel.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE, model.AccessGroupId);
                return View(viewModel);
            }

            // AutoMapper converts the request into the service's new-subscription model. The
            // entity returned by CreateAsync supplies the id and name for the audit entry.
            var newSubscription = Mapper.Map<EventSubscriptionModelNew>(model);

            var createdSubscription = await _subscriptionService.CreateAsync(newSubscription);

            await AddAuditRecord(LoggableAction.Create, createdSubscription.Id, $"Event subscription '{createdSubscription.Name}' created", createdSubscription.Name);
            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_READ)]
        public async Task<IActionResult> Edit(long id, [FromQuery] bool readOnly)
        {
            // A missing id returns 404 before any mapping happens.
            var subscription = await _subscriptionService.GetByIdAsync(id);
            if (subscription == null)
            {
                return NotFound();
            }
            var updateModel = Mapper.Map<EventSubscriptionUpdateRequest>(subscription);
            // Stored action parameters are turned into table rows. A Type text that does not parse
            // as a DataType member falls back to DataType.String.
            var viewModel = new EventSubscriptionUpdateViewModel
            {
                Data = updateModel,
                TargetEntityParams = updateModel.ActionParameters.Select(x => new WorkDefinitionParamViewModel
                {
                    Name = x.Name,
                    DataType = Enum.TryParse(x.Type, out DataType dataType) ? dataType : DataType.String,
                    Type = x.Type,
                    ParameterValue = x.ParameterValue,
                    Description = x.Description,
                    RpaParameterId = x.RpaParameterId
                }).ToList()
            };
            // The available parameter list is fetched only when some row has Type "data". For each
            // such row, the entry whose display text equals the row name is marked selected. Find
            // marks only the first match, and a name with no match selects nothing.
            if (viewModel.TargetEntityParams.Any(x => x.Type == "data"))
            {
                var hydratedParameters = await _htmxDataService.GetParameterTableDataAsync();
                viewModel.RpaParameterSelectList = hydratedParameters.AvailableParameters.ToDropdownValues();
                foreach (var dataParameter in viewModel.TargetEntityParams.Where(x => x.Type == "data"))
                {
                    var existingParameter = viewModel.RpaParameterSelectList.Find(x => x.Text == dataParameter.Name);
                    if (existingParameter != null)
                    {
                        existingParameter.Selected = true;
                    }
                }
            }

            // Both sections get their dropdowns because the edit page shows every section at once.
            // PopulateListsAsync returns the same instance it received, so the cast back succeeds.
            viewModel = (EventSubscriptionUpdateViewModel)(await PopulateListsAsync(viewModel, observableEntitySection: true, handlerSection: true));
            viewModel.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE, updateModel.AccessGroupId);
            // CanEdit is the inverse of the inherited disable check for the subscription's own
            // access group. IsDisabled reflects only the readOnly query flag.
            viewModel.CanEdit = !await IsDisableEditViewModelAsync(subscription.AccessGroupId, PermissionEnum.EVENT_SUBSCRIPTIONS_UPDATE);
            viewModel.IsDisabled = readOnly;
            await AddAuditRecord(LoggableAction.Read, id, "Event subscription was read", subscription.Name);
            return View(viewModel);
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_UPDATE)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(long id, EventSubscriptionUpdateViewModel model)
        {
            // The edit form posts all three sections together, so every wizard step is checked,
            // and the || chain stops at the first failing step. On failure the dropdowns are
            // refilled before the view is rendered again.
            if (!ValidateStep(0, model) || !ValidateStep(1, model) || !ValidateStep(2, model))
            {
                model.ValidationError = _sharedLocalizer["EventSubscriptions_FillRequiredFields"];
                model = (EventSubscriptionUpdateViewModel)(await PopulateListsAsync(model, observableEntitySection: true, handlerSection: true));
                model.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE, model.Data.AccessGroupId);
                return View(model);
            }

            // The route id overrides any id in the posted data, so the update targets the
            // subscription named in the URL.
            model.Data.Id = id;
            var subscription = Mapper.Map<EventSubscriptionModelEdit>(model.Data);
            await _subscriptionService.UpdateAsync(subscription);
            await AddAuditRecord(LoggableAction.Update, subscription.Id, $"Event subscription '{subscription.Name}' updated", subscription.Name);
            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_DELETE)]
        [HttpGet]
        public async Task<IActionResult> Delete(int id)
        {
            // An unknown id gives 404. Otherwise the confirmation page shows the mapped
            // subscription and the read is audited.
            var result = await _subscriptionService.GetByIdAsync(id);
            if (result == null)
            {
                return NotFound();
            }
            var model = Mapper.Map<EventSubscriptionDeleteViewModel>(result);
            await AddAuditRecord(LoggableAction.Read, id, "Event subscription was read", result.Name);
            return View(model);
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_DELETE)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(EventSubscriptionDeleteViewModel model)
        {
            try
            {
                // The delete audit entries are written only after DeleteAsync returns, so a failed
                // delete leaves no delete record.
                await _subscriptionService.DeleteAsync(model.Id);
                await AddAuditRecord(LoggableAction.Delete, model.Id, $"Event subscription '{model.Name}' deleted", model.Name);
                await AddAuditRecord(LoggableAction.Delete, model.Id, $"Event subscription was deleted successfully", model.Name);
                return RedirectToAction(nameof(Index));
            }
            catch (ItemNotFoundException)
            {
                // An ItemNotFoundException from the service becomes a 404 response.
                return NotFound();
            }
            catch (DbUpdateException)
            {
                // A database update failure redirects back to the confirmation page, carrying the
                // localized DeleteEventSubscription text in the query string as ErrorMessage.
                return RedirectToAction(nameof(Delete), new { id = model.Id, ErrorMessage = Localizer["DeleteEventSubscription"] });
            }
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_UPDATE)]
        [HttpPost]
        public async Task<IActionResult> SetStatus(long id, bool isActive)
        {
            // The status change goes through the list service. The audit entry records only the
            // id, with an empty name, because no entity is loaded here.
            await _eventSubscriptionListService.SetStatusAsync(id, isActive);
            await AddAuditRecord(LoggableAction.Update, id, "Event subscription status changed", string.Empty);
            return Ok();
        }

        /// <summary>
        /// Reloads the lists of the observable entity configuration fieldset.
        /// </summary>
        [HttpPost]
        public async Task<RazorComponentResult> UpdateObservableEntity(WizardNavigationRequest request, [FromForm] EventSubscriptionCreateViewModel form)
        {
            // A wizard model is rebuilt at the posted step only when a WizardId is sent. Otherwise
            // form.Wizard stays as model binding produced it.
            if (!string.IsNullOrEmpty(request.WizardId))
            {
                form.Wizard = BuildWizardModel(request.CurrentStepIndex);
                form.Wizard.WizardId = request.WizardId;
            }
            // Only the observable entity lists are refilled, so the returned fieldset reflects the
            // posted entity type and access group without touching the handler section.
            var viewModel = await PopulateListsAsync(form, observableEntitySection: true, handlerSection: false);

            return new RazorComponentResult<Pages.EventSubscriptions.ObservableEntityConfigurationFieldset>(viewModel);
        }

        [HttpPost]
        public async Task<RazorComponentResult> UpdateEventHandlerType(WizardNavigationRequest request, [FromForm] EventSubscriptionCreateViewModel form)
        {
            if (!string.IsNullOrEmpty(request.WizardId))
            {
                form.Wizard = BuildWizardModel(request.CurrentStepIndex);
                form.Wizard.WizardId = request.WizardId;
            }
            // Only the handler lists are refilled. The target entity list follows the posted
            // handler type, and types other than StartWorkflow and StartWorkItem leave it empty.
            var viewModel = await PopulateListsAsync(form, observableEntitySection: false, handlerSection: true);

            return new RazorComponentResult<Pages.EventSubscriptions.EventHandlerConfigurationFieldset>(viewModel);
        }

        [HttpPost]
        public async Task<RazorComponentResult> UpdateActionEntity(WizardNavigationRequest request, [FromForm] EventSubscriptionCreateViewModel form)
        {
            // Unlike the two fieldset actions above, this action always rebuilds the wizard, even
            // when WizardId is empty.
            form.Wizard = BuildWizardModel(request.CurrentStepIndex);
            form.Wizard.WizardId = request.WizardId;

            var hydratedParameters = await _htmxDataService.GetParameterTableDataAsync();
            // Available data parameters are loaded for the dropdowns of the parameter rows.
            form.RpaParameterSelectList = hydratedParameters.AvailableParameters.ToDropdownValues();
            // Parameter rows are reloaded from the chosen action entity, replacing any rows posted
            // with the form.
            form.TargetEntityParams = await ListEnityParametersAsync(form.Data.ActionEntityId, form.Data.HandlerType);
            var viewModel = await PopulateListsAsync(form, observableEntitySection: false, handlerSection: true);

            return new RazorComponentResult<Pages.EventSubscriptions.EventHandlerConfigurationFieldset>(viewModel);
        }

        [HttpPost]
        public async Task<RazorComponentResult> WizardNavigate(WizardNavigationRequest request, EventSubscriptionCreateViewModel form)
        {
            // The wizard model is rebuilt from the posted step index, because nothing about the
            // wizard is stored between requests.
            form.Wizard = BuildWizardModel(request.CurrentStepIndex);
            form.Wizard.WizardId = request.WizardId;
            form.AccessGroupsList = await GetAvailableAccessGroupsAsync(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE, form.Data.AccessGroupId);
            if (request.Action == WizardNavigationAction.Next)
            {
                // Only moving forward is validated; Previous, Skip and GoToStep move without
                // checks. A failing step is re-rendered with both sections refilled and the
                // validation message set.
                if (!ValidateStep(request.CurrentStepIndex, form))
                {
                    form.Wizard.ValidationError = _sharedLocalizer["EventSubscriptions_FillRequiredFields"];
                    form = (EventSubscriptionCreateViewModel)(await PopulateListsAsync(form, observableEntitySection: true, handlerSection: true));
                    return new RazorComponentResult<Pages.EventSubscriptions.EventSubscriptionView>(form);
                }
                form.Wizard.GoToNextStep();
            }
            else if (request.Action == WizardNavigationAction.Previous)
            {
                form.Wizard.GoToPreviousStep();
            }
            else if (request.Action == WizardNavigationAction.Skip)
            {
                form.Wizard.SkipStep();
            }
            else if (request.Action == WizardNavigationAction.GoToStep)
            {
                // A GoToStep request without a target index goes to the first step.
                form.Wizard.GoToStep(request.TargetStepIndex ?? 0);
            }
            // Both of these moves land on step 1, the observable entity step, so only its lists
            // are loaded. Other moves load no lists here.
            if ((request.CurrentStepIndex == 0 && request.Action == WizardNavigationAction.Next) || (request.CurrentStepIndex == 2 && request.Action == WizardNavigationAction.Previous))
            {
                form = (EventSubscriptionCreateViewModel)(await PopulateListsAsync(form, observableEntitySection: true, handlerSection: false));
            }

            // Moving forward from step 1 lands on the handler step. It needs the handler lists
            // and, once an action entity is chosen, its parameter rows. Rows already posted with
            // the form are kept, so coming back to this step keeps edited values. The entity's own
            // parameters are loaded only when no rows were posted.
            if (request.CurrentStepIndex == 1 && request.Action == WizardNavigationAction.Next)
            {
                form = (EventSubscriptionCreateViewModel)(await PopulateListsAsync(form, observableEntitySection: false, handlerSection: true));
                var hydratedParameters = await _htmxDataService.GetParameterTableDataAsync();
                if (!string.IsNullOrEmpty(form.Data.ActionEntityId))
                {
                    form.RpaParameterSelectList = hydratedParameters.AvailableParameters.ToDropdownValues();
                    form.TargetEntityParams = form.TargetEntityParams != null && form.TargetEntityParams.Count > 0
                        ? form.TargetEntityParams
                        : await ListEnityParametersAsync(form.Data.ActionEntityId, form.Data.HandlerType);
                }
            }

            return new RazorComponentResult<Pages.EventSubscriptions.EventSubscriptionView>(form);
        }

        [PermissionAuthorize(PermissionEnum.EVENT_SUBSCRIPTIONS_CREATE)]
        [HttpPost]
        public async Task<RazorComponentResult> WizardFinish(WizardNavigationRequest request, EventSubscriptionCreateViewModel form)
        {
            form.Wizard = BuildWizardModel(request.CurrentStepIndex);
            form.Wizard.WizardId = request.WizardId;

            // Only the posted current step is validated. Earlier steps were checked only if
            // WizardNavigate moved forward past them.
            if (!ValidateStep(request.CurrentStepIndex, form))
            {
                form.Wizard.ValidationError = _sharedLocalizer["EventSubscriptions_FillRequiredFields"];
                form = (EventSubscriptionCreateViewModel)(await PopulateListsAsync(form, observableEntitySection: true, handlerSection: true));
                return new RazorComponentResult<Pages.EventSubscriptions.EventSubscriptionView>(form);
            }
            // The wizard data is mapped and created the same way as in the non-wizard Create
            // action, and the creation is then audited.
            var newSubscription = Mapper.Map<EventSubscriptionModelNew>(form.Data);
            var createdSubscription = await _subscriptionService.CreateAsync(newSubscription);

            await AddAuditRecord(LoggableAction.Create, createdSubscription.Id, $"Event subscription '{createdSubscription.Name}' created", createdSubscription.Name);
            // The HX-Redirect header tells htmx on the client to navigate to the list page. The
            // component body is still returned with it.
            Response.Headers.Append("HX-Redirect", "/EventSubscriptions");
            return new RazorComponentResult<Pages.EventSubscriptions.EventSubscriptionView>(form);
        }

        [HttpPost]
        public async Task<RazorComponentResult> AddParameterRow([FromForm(Name = "Data.ActionParameters")] List<WorkDefinitionParamViewModel> parameters, EventSubscriptionCreateViewModel form)
        {
            // Rows are bound from the Data.ActionParameters form fields, a blank row is appended,
            // and the whole table is recomposed. Loading project parameters is offered only for
            // StartWorkItem handlers.
            parameters.Add(WorkDefinitionParamExtensions.CreateEmpty());

            var initialData = await _htmxDataService.GetParameterTableDataAsync();
            var table = ParametersTable.Compose(initialData, parameters, ControllerName, parametersFormName: "Data.ActionParameters", allowProjectParametersLoading: form.Data.HandlerType == EventHandlerActionTypes.StartWorkItem);

            return new RazorComponentResult<ParametersTable>(table);
        }

        /// <summary>
        /// Part of the script interface. Updates a single parameter row.
        /// </summary>
        [HttpPost]
        public async Task<RazorComponentResult> UpdateParameter([FromQuery(Name = "parameterIndex")] int parameterIndex, [FromForm(Name = "Data.ActionParameters")] List<WorkDefinitionParamViewModel> parameters)
        {
            // parameterIndex addresses the posted list, so it must lie between 0 and the row count
            // minus one. An index outside that range throws ArgumentOutOfRangeException.
            var parameter = parameters[parameterIndex];

            var hydratedParameters = await _htmxDataService.GetParameterTableDataAsync();

            // The row is rehydrated against a freshly loaded parameter list and its hydrated
            // values, then rendered at the same index under the Data.ActionParameters form name.
            var refreshedRpaParameters = hydratedParameters.AvailableParameters.ToDropdownValues();
            var rehydratedParameter = parameter.ToHydrated(refreshedRpaParameters, hydratedParameters.HydratedValues);
            var component = Parameter.Compose(rehydratedParameter, refreshedRpaParameters, ControllerName, parameterIndex, "Data.ActionParameters");

            return new RazorComponentResult<Parameter>(component);
        }

        /// <summary>
        /// Part of the script interface. Updates the entire parameters table.
        /// </summary>
        [HttpPost]
        public async Task<RazorComponentResult> RemoveParameterRow([FromQuery(Name = "parameterIndex")] int parameterIndex, [FromForm(Name = "Data.ActionParameters")] List<WorkDefinitionParamViewModel> parameters, EventSubscriptionCreateViewModel form)
        {
            // The row is removed from the posted list, with the same index range rule as
            // UpdateParameter, and the table is recomposed from the shortened list.
            parameters.RemoveAt(parameterIndex);

            var hydratedParameters = await _htmxDataService.GetParameterTableDataAsync();
            var table = ParametersTable.Compose(hydratedParameters, parameters, ControllerName, parametersFormName: "Data.ActionParameters", allowProjectParametersLoading: form.Data.HandlerType == EventHandlerActionTypes.StartWorkItem);

            return new RazorComponentResult<ParametersTable>(table);
        }

        [HttpPost]
        public async Task<RazorComponentResult> LoadProjectParameters(EventSubscriptionCreateViewModel form)
        {
            // Project parameters are loaded only for StartWorkItem handlers with a numeric action
            // entity id. Any other input, or a project without an active version, falls through to
            // an empty table.
            if (form.Data.HandlerType == EventHandlerActionTypes.StartWorkItem && long.TryParse(form.Data.ActionEntityId, out long definitionId))
            {
                // The work definition leads to its project, and the project's active version holds
                // the stored file.
                var definition = await _workDefinitionListService.GetDefinitionByIdAsync(definitionId);
                var project = await _projectService.GetByIdAsync(definition.ProjectId);
                if (project.ActiveVersion != null)
                {
                    // GetFileAsync is reached through the project service's versioned
                    // stored-entity interface. The stream is disposed when the method returns.
                    await using var stream = await ((IVersionedStoredEntityService<RpaProject, RpaProjectVersion>)_projectService).GetFileAsync(project.ActiveVersion);
                    // Parameters are read from the file at the version's entry point. Each becomes
                    // a custom String row whose value is its default expression. A null result or
                    // a null parameter collection gives an empty list.
                    var parameters = await _evvivioProjectService.GetParametersAsync(stream, project.ActiveVersion.EntryPoint);
                    var parameterList = parameters?.Parameters?.Select(p => new WorkDefinitionParamViewModel
                    {
                        Name = p.Name,
                        DataType = DataType.String,
                        Type = "custom",
                        ParameterValue = p.DefaultValueExpression,
                        Description = p.Description
                    }).ToList() ?? [];

                    var tableData = await _htmxDataService.GetParameterTableDataAsync();
                    var table = ParametersTable.Compose(tableData, parameterList, ControllerName, parametersFormName: "Data.ActionParameters", allowProjectParametersLoading: true);
                    return new RazorComponentResult<ParametersTable>(table);
                }
            }
            // This empty table still allows project parameter loading, so the user can try again
            // after choosing another entity.
            var emptyTableData = await _htmxDataService.GetParameterTableDataAsync();
            var emptyTable = ParametersTable.Compose(emptyTableData, [], ControllerName, parametersFormName: "Data.ActionParameters", allowProjectParametersLoading: true);
            return new RazorComponentResult<ParametersTable>(emptyTable);
        }

        /// <summary>
        /// Builds the three-step create wizard. The step order must match the indexes that
        /// ValidateStep and WizardNavigate test: 0 for basic info, 1 for event selection, 2 for
        /// target action. Free step navigation is turned off, and the current step defaults to 0.
        /// </summary>
        private WizardModel BuildWizardModel(int currentStepIndex = 0)
        {
            var wizard = new WizardModel
            {
                NavigationUrl = "/EventSubscriptions/WizardNavigate",
                FinishUrl = "/EventSubscriptions/WizardFinish",
                BackButtonText = _sharedLocalizer["EventSubscriptions_Back"],
                NextButtonText = _sharedLocalizer["EventSubscriptions_Next"],
                FinishButtonText = _sharedLocalizer["Create"],
                CurrentStepIndex = currentStepIndex,
                AllowStepNavigation = false
            };

            wizard
                .AddStep(_sharedLocalizer["EventSubscriptions_EventBasicInfo"])
                .AddStep(_sharedLocalizer["EventSubscriptions_EventSelection"])
                .AddStep(_sharedLocalizer["EventSubscriptions_EventTargetAction"]);

            return wizard;
        }

        /// <summary>
        /// Checks the required fields of one step, and any index other than 0, 1 or 2 passes. For
        /// example, step 1 with an entity id but no status fails. Step 2 with handler None fails
        /// even when an action entity id is set.
        /// </summary>
        private static bool ValidateStep<TDataModel>(int stepIndex, EventSubscriptionViewModelBase<TDataModel> form)
            where TDataModel : EventSubscriptionApiModel
        {
            // Step 1: Basic Info - Name is required
            if (stepIndex == 0 && string.IsNullOrEmpty(form.Data.Name))
            {
                return false;
            }

            // Step 2: Observable Entity - Entity and Status are required
            if (stepIndex == 1)
            {
                if (string.IsNullOrEmpty(form.Data.ObservableEntityId) || !form.Data.ObservableEntityStatus.HasValue)
                {
                    return false;
                }
            }

            // Step 3: Handler - Type and Entity are required
            if (stepIndex == 2)
            {
                if (string.IsNullOrEmpty(form.Data.ActionEntityId) || form.Data.HandlerType == EventHandlerActionTypes.None)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refills the dropdowns of the requested sections on the view model it is given and
        /// returns that same object, which is why callers can cast the result back to their
        /// concrete type.
        /// </summary>
        private async Task<EventSubscriptionViewModelBase<TDataModel>> PopulateListsAsync<TDataModel>(EventSubscriptionViewModelBase<TDataModel> form, bool observableEntitySection, bool handlerSection) where TDataModel : EventSubscriptionApiModel
        {
            if (observableEntitySection)
            {
                // Entity types skip the zero enum value, and Distinct drops members that share a
                // value. The item matching the posted type is marked selected.
                form.EntityTypeList = Enum.GetValues<ObservableEntityTypes>()
                    .Where(c => c != 0)
                    .Distinct()
                    .Select(x => new SelectListItem(x.ToString(), x.ToString(), x == form.Data.ObservableEntityType))
                    .ToList();
                if (string.IsNullOrEmpty(form.Data.ObservableEntityId))
                {
                    // While no observed entity is chosen, the first type entry is also marked
                    // selected.
                    form.EntityTypeList[0].Selected = true;
                }
                // Entity and status lists follow the posted entity type. Entities are filtered by
                // the posted access group, and a numeric posted entity id preselects its entry.
                form.ObservableEntityList = await ListObservableEntitiesAsync(form.Data.ObservableEntityType, form.Data.AccessGroupId, form.Data.ObservableEntityId);
                form.ObservableEntityStatusList = ListAvailableStatuses(form.Data.ObservableEntityType, form.Data.ObservableEntityStatus);
            }
            if (handlerSection)
            {
                // Handler types are listed the same way, skipping the zero member and marking the
                // posted type.
                form.HandlerTypeList = Enum.GetValues<EventHandlerActionTypes>()
                    .Where(c => c != 0)
                    .Distinct()
                    .Select(x => new SelectListItem(x.ToString(), x.ToString(), x == form.Data.HandlerType))
                    .ToList();
                if (string.IsNullOrEmpty(form.Data.ActionEntityId))
                {
                    form.HandlerTypeList[0].Selected = true;
                }
                // The target list reuses the entity lookup: StartWorkflow lists workflow schemas
                // and StartWorkItem lists work definitions. Any other handler type gets an empty
                // list.
                form.TargetEntityList = form.Data.HandlerType switch
                {
                    EventHandlerActionTypes.StartWorkflow => await ListObservableEntitiesAsync(ObservableEntityTypes.Workflow, form.Data.AccessGroupId, form.Data.ActionEntityId),
                    EventHandlerActionTypes.StartWorkItem => await ListObservableEntitiesAsync(ObservableEntityTypes.WorkDefinition, form.Data.AccessGroupId, form.Data.ActionEntityId),
                    _ => []
                };
            }

            return form;
        }

        /// <summary>
        /// Turns the entities of one type into dropdown items keyed by id. The selected id is
        /// parsed once: for "42" only the entity with id 42 is selected. A null or non-numeric id
        /// selects nothing, not even an entity with id 0, because selectedIdDefined is false.
        /// Unknown entity types give an empty list.
        /// </summary>
        private async Task<List<SelectListItem>> ListObservableEntitiesAsync(ObservableEntityTypes entityType, long? accessGroupId, string? selectedEntityId = null)
        {
            var selectedIdDefined = long.TryParse(selectedEntityId, out long selectedId);

            return entityType switch
            {
                ObservableEntityTypes.WorkDefinition
                    => (await _htmxDataService.GetWorkDefinitionsAsync(accessGroupId)).Select(p => new SelectListItem
                    {
                        Value = p.Id.ToString(),
                        Text = p.Name,
                        Selected = selectedIdDefined && selectedId == p.Id
                    })
                    .ToList(),

                ObservableEntityTypes.Workflow
                    => (await _htmxDataService.GetWorkflowSchemasAsync(accessGroupId)).Select(p => new SelectListItem
                    {
                        Value = p.Id.ToString(),
                        Text = p.Name,
                        Selected = selectedIdDefined && selectedId == p.Id
                    })
                    .ToList(),

                ObservableEntityTypes.DataQueue
                    => (await _htmxDataService.GetDataQueuesAsync(accessGroupId)).Select(p => new SelectListItem
                    {
                        Value = p.Id.ToString(),
                        Text = p.Name,
                        Selected = selectedIdDefined && selectedId == p.Id
                    })
                    .ToList(),

                _ => [],
            };
        }

        /// <summary>
        /// Lists the statuses of one entity type, with the enum name as text and its integer as
        /// value. Work and workflow statuses drop their zero member; data queue statuses keep every
        /// member. A null selectedStatus never equals an int, so then nothing is selected.
        /// </summary>
        private static List<SelectListItem> ListAvailableStatuses(ObservableEntityTypes entityType, int? selectedStatus = default)
        {
            return entityType switch
            {
                ObservableEntityTypes.WorkDefinition => Enum.GetValues<WorkStatus>()
                    .Where(c => c != 0)
                    .Select(x => new SelectListItem(x.ToString(), ((int)x).ToString(), (int)x == selectedStatus))
                    .ToList(),
                ObservableEntityTypes.Workflow => Enum.GetValues<WorkflowStatuses>()
                    .Where(c => c != 0)
                    .Select(x => new SelectListItem(x.ToString(), ((int)x).ToString(), (int)x == selectedStatus))
                    .ToList(),
                ObservableEntityTypes.DataQueue => Enum.GetValues<DataQueueStatus>()
                    .Select(x => new SelectListItem(x.ToString(), ((int)x).ToString(), (int)x == selectedStatus))
                    .ToList(),
                _ => [],
            };
        }

        /// <summary>
        /// Reads the default parameters of the chosen action entity. A non-numeric id, or a handler
        /// type other than StartWorkItem or StartWorkflow, gives an empty list.
        /// </summary>
        private async Task<List<WorkDefinitionParamViewModel>> ListEnityParametersAsync(string targetEntityIdentifier, EventHandlerActionTypes handlerType)
        {
            var workDefinitionParams = new List<WorkDefinitionParamViewModel>();
            if (long.TryParse(targetEntityIdentifier, out long targetEntityId))
            {
                if (handlerType == EventHandlerActionTypes.StartWorkItem)
                {
                    // Work definition parameters are copied field by field, keeping their id,
                    // type, value and description, with the data type set to String.
                    var workDefinition = await _workDefinitionListService.GetByIdAsync(targetEntityId);
                    workDefinitionParams = [.. workDefinition.WorkDefinitionParams.Select(x => new WorkDefinitionParamViewModel
                    {
                        Id = x.Id,
                        Name = x.Name,
                        DataType = DataType.String,
                        Type = x.Type,
                        ParameterValue = x.ParameterValue,
                        Description = x.Description
                    })];
                }
                else if (handlerType == EventHandlerActionTypes.StartWorkflow)
                {
                    // Workflow parameters come from the activity sequence. Each one becomes a
                    // custom row with DataType.String, an empty description and a value converted
                    // according to its parameter kind.
                    var workflow = await _workflowListService.GetByIdAsync(targetEntityId);
                    workDefinitionParams = [];
                    foreach (var parameter in workflow.ActivitySequence.Parameters)
                    {
                        // Numbers use ToString, a missing boolean becomes "false", and dates use
                        // the yyyy-MM-ddTHH:mm:ss pattern. Unknown kinds give an empty string,
                        // while a null number or date leaves the value null.
                        var (dataType, value) = parameter switch
                        {
                            ActivityParameter.PlainTextParameter { Value: var stringValue } => (DataType.String, stringValue),
                            ActivityParameter.PlainNumberParameter { Value: var intValue } => (DataType.Integer, intValue?.ToString()),
                            ActivityParameter.BooleanParameter { Value: var boolValue } => (DataType.Boolean, boolValue?.ToString() ?? "false"),
                            ActivityParameter.DateTimeParameter { Value: var dateValue } => (DataType.String, dateValue?.ToString("yyyy-MM-ddTHH:mm:ss")),
                            _ => (DataType.String, string.Empty)
                        };
                        workDefinitionParams.Add(new WorkDefinitionParamViewModel
                        {
                            Name = parameter.Name,
                            DataType = DataType.String,
                            Type = "custom",
                            ParameterValue = value,
                            Description = string.Empty
                        });
                    }
                }
            }
            return workDefinitionParams;
        }
    }
}
