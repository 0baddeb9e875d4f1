/*
 * Renders the workflow editor header (name, run, stop, save and settings buttons) and turns the
 * Fluxor sequence and form state into a workflow model that is dispatched as a create or update
 * action. The Assemble methods read activities, links, ports, parameters and results from the
 * sequence state and skip any id whose container lookup returns null. Unsaved changes are guarded
 * two ways: a registered location-changing handler shows confirmation dialogs, and the rendered
 * script's beforeunload listener is switched on and off through the window.updateState interop
 * call. FirstCallOnLocationChanging is shared by the handler and both dialog methods: set when a
 * dialog opens, cleared only when navigation is prevented.
 */
using AutoMapper;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Pages.Common.ModalDialog.ModalDialog;
using Master.Pages.Common.ModalDialog.Parametrs;
using Master.Pages.Common.ModalDialog.Services;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Master.Store.WorkflowFormUseCase;
using static Master.Store.WorkflowFormUseCase.WorkflowFormActions;
using static Master.Store.WorkflowGridUseCase.WorkflowGridActions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Master.Pages.Common.ModalDialog.Models;
using Master.Store.WorkflowCanvasUseCase.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.HtmlHelpers;

namespace Master.Pages.Workflows.Components.DiagramForm {
	public sealed class WorkflowForm : FluxorComponent {

		/// <summary>
		/// Attribute added to every element this component renders, and also present on the script
		/// tag, so styles keyed to it match this component's markup.
		/// </summary>
		private const string CssScope = "b-tu0ir1ax7b";
		private const string IconFolder = "/Images/Workflows/ActivityPicker/";
		/// <summary>
		/// Defines window.updateState, which the interop calls below use to set two globals; the
		/// beforeunload listener asks the browser to confirm leaving only while both hasChanges and
		/// modalRedirect are true.
		/// </summary>
		private const string UnloadGuardScript =
			"<script b-tu0ir1ax7b>\r\n" +
			"    window.updateState = (hasChanges, modalRedirect) => {\r\n" +
			"        window.hasChanges = hasChanges;\r\n" +
			"        window.modalRedirect = modalRedirect;\r\n" +
			"    };\r\n" +
			"\r\n" +
			"\twindow.addEventListener('beforeunload', function(event) {\r\n" +
			"        if (hasChanges && modalRedirect) {\r\n" +
			"\t\t\tevent.preventDefault();\r\n" +
			"\t\t\tevent.returnValue = '';\r\n" +
			"\t\t}\r\n" +
			"\t});\r\n" +
			"</script>";

		[CascadingParameter] public long? WorkflowSchemaId { get; set; }

		[Inject] private IMapper Mapper { get; set; } = null!;

		[Inject] private IDispatcher Dispatcher { get; set; } = null!;

		[Inject] private IState<WorkflowSequenceState> SequenceState { get; set; } = null!;

		[Inject] private IState<WorkflowFormState> FormState { get; set; } = null!;

		[Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;

		[Inject] private NavigationManager NavigationManager { get; set; } = null!;

		[Inject] private IModalDialogService ModalDialogService { get; set; } = null!;

		[Inject] private IJSRuntime JSRuntime { get; set; } = null!;

		[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

		/// <summary>
		/// Handle for the location-changing handler registered on first render; it stays null if
		/// the component never rendered, hence the null-conditional dispose.
		/// </summary>
		private IDisposable? registration;
		/// <summary>
		/// Page URI captured on first render; OnLocationChanging compares navigation targets
		/// against it.
		/// </summary>
		private string CurrentUrl = string.Empty;
		/// <summary>
		/// Set when an unsaved-changes dialog opens, so later navigations in the same attempt skip
		/// a second dialog; reset only when navigation is cancelled.
		/// </summary>
		private bool FirstCallOnLocationChanging = false;

		#region PrivateMethods

		/// <summary>
		/// Shared by create and update paths: both model types get the same fields from form state,
		/// and callers add Id afterwards with a with-expression for the edit case.
		/// </summary>
		private TModel CreateUpdateActionModel<TModel>()
			where TModel : WorkflowModel, new() => new() {
				Name = FormState.Value.Name,
				Description = FormState.Value.Description,
				AccessGroupId = FormState.Value.AccessGroupId,
				ActivitySequence = AssembleFromState(),
			};

		private ActivitySequenceModel AssembleFromState() {
			return new ActivitySequenceModel {
				Activities = AssembleActivities(),
				Connections = AssembleConnections(),
				Parameters = AssembleParameters()
			};
		}

		/// <summary>
		/// Walks link ids in container order; an id with no stored link is dropped. Canvas port ids
		/// are copied into metadata next to the logical source and target ports.
		/// </summary>
		private List<ActivityConnectionModel> AssembleConnections() {
			var connectionModelList = SequenceState.Value.LinksContainer.Ids
				.Select(lId => SequenceState.Value.LinksContainer.GetByKey(lId))
				.Where(x => x is not null)
				.Select(l => new ActivityConnectionModel() {
					Id = l!.Id,
					SourceId = l.SourceId,
					TargetId = l.TargetId,
					SourcePort = l.SourcePort,
					TargetPort = l.TargetPort,
					Metadata = new ConnectionMetadata {
						Link = new ConnectionCanvasMetadata {
							Id = l.Id,
							SourcePortId = l.SourcePortId,
							TargetPortId = l.TargetPortId
						}
					}
				}).ToList();
			return connectionModelList;
		}

		/// <summary>
		/// For each activity, resolves its parameter, result and port ids through the sequence
		/// state containers, again dropping ids that resolve to null, and packs canvas position,
		/// ports and hidden flag into metadata. Coordinates are cast to float.
		/// </summary>
		private List<ActivityModel> AssembleActivities() {
			var model = new List<ActivityModel>();
			foreach (var (id, activity) in SequenceState.Value.ActivitiesContainer.ById) {
				var parameters = activity.ParameterIds
					.Select(pId => SequenceState.Value.ParametersContainer.GetByKey(pId))
					.Where(x => x is not null)
					.Select(p => p!.ToActivityParameter())
					.ToList();
				var results = activity.ResultIds
					.Select(rId => SequenceState.Value.ResultContainer.GetByKey(rId))
					.Where(x => x is not null)
					.Select(r => new ActivityResult(r!.Name, r.Type, r.Value))
					.ToList();
				var portModels = activity.PortIds
					.Select(pId => SequenceState.Value.PortsContainer.GetByKey(pId))
					.Where(x => x is not null)
					.Select(p => (ActivityPortMetadata)p!)
					.ToList();
				var blockMetaData = new ActivityMetadata {
					Block = new ActivityCanvasMetadata {
						Id = activity.Id,
						CoordinateX = (float)activity.Position.CoordinateX,
						CoordinateY = (float)activity.Position.CoordinateY,
						Ports = portModels,
						IsHidden = activity.IsHidden
					}
				};

				var item = new ActivityModel {
					Id = id,
					Name = activity.Name,
					Description = activity.Description,
					UniqueName = activity.UniqueName,
					Parameters = parameters,
					Results = results,
					Metadata = blockMetaData
				};

				model.Add(item);
			}
			return model;
		}

		/// <summary>
		/// Workflow-level parameters come from form state, not from the sequence state containers
		/// used for activities.
		/// </summary>
		private List<ActivityParameter> AssembleParameters()
			=> FormState
			.Value
			.Parameters
			.Select(x => x.ToActivityParameter())
			.ToList();

		#endregion

		protected override void OnInitialized() {
			base.OnInitialized();
			// Both handlers run when these actions are dispatched anywhere in the store, including
			// the attempt this component dispatches itself from OnRunSchemaClick.
			SubscribeToAction<UpdateWorkflowExecutingStatusAction>(HandleUpdateWorkflowExecutingStatusAction);
			SubscribeToAction<RunUnsavedWorkflowAttemptAction>(HandleRunUnsavedWorkflowAttemptAction);
		}

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Registration happens once, after the first render, so a re-render does not add
            // duplicate handlers.
            if (firstRender) {
				registration = NavigationManager.RegisterLocationChangingHandler(OnLocationChanging);
				CurrentUrl = NavigationManager.Uri;
			}
			// Runs after every render so the browser guard follows the current HasChanges value;
			// the second argument re-arms the prompt.
			await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);

			await base.OnAfterRenderAsync(firstRender);
        }

        #region Button Methods

        private void OnSaveSchemaClick() {
			// Clears the critical-error flag before each save attempt, which re-enables Run and
			// Stop once the state re-renders.
			FormState.Value.CriticalErrorOccurred = false;
			// A null, empty or whitespace-only name stops the save with a dialog, and no create or
			// update is dispatched.
			if (string.IsNullOrWhiteSpace(FormState.Value.Name)) {
				Dispatcher.Dispatch(new ShowModalDialogAction(Localizer["WorkflowNameRequiredMessage"]));
				return;
			}

			// An existing schema id means update; without one a new workflow is created.
			if (WorkflowSchemaId.HasValue) {
				var updateModel = CreateUpdateActionModel<WorkflowModelEdit>() with {
					Id = WorkflowSchemaId.Value
				};
				var action = new UpdateWorkflowAction(updateModel);
				Dispatcher.Dispatch(action);
			} else {
				var createModel = CreateUpdateActionModel<WorkflowModelNew>();
				var action = new CreateWorkflowAction(createModel);
				Dispatcher.Dispatch(action);
			}
		}

		private void OnRunSchemaClick() {
			// Unsaved changes go through a confirmation dialog, handled in
			// HandleRunUnsavedWorkflowAttemptAction; otherwise the saved workflow is run by id.
			if (SequenceState.Value.HasChanges) {
				Dispatcher.Dispatch(new RunUnsavedWorkflowAttemptAction(SequenceState.Value.HasChanges));
			} else {
				Dispatcher.Dispatch(new RunWorkflowByIdAction(WorkflowSchemaId!.Value));
			}
		}

		private void OnShowSettingsModalClick()
			=> Dispatcher.Dispatch(new ShowSettingsModal (
				FormState.Value.Name,
				FormState.Value.Description ?? "",
				FormState.Value.AccessGroupId,
				FormState.Value.Parameters));

		/// <summary>
		/// Example: with schema id 5, no critical error and status InProcess, Run is disabled and
		/// Stop is enabled; once the status changes, the two swap.
		/// </summary>
		private bool IsRunDisabled
			=> !WorkflowSchemaId.HasValue
			|| FormState.Value.CriticalErrorOccurred
			|| SequenceState.Value.WorkflowStatus == WorkflowStatuses.InProcess;

		private bool IsStopDisabled
			=> !WorkflowSchemaId.HasValue
			|| FormState.Value.CriticalErrorOccurred
			||  SequenceState.Value.WorkflowStatus != WorkflowStatuses.InProcess;
        
        private void OnStopSchemaClick()
        {
            if (!WorkflowSchemaId.HasValue) {
                return;
            }
            Dispatcher.Dispatch(new StopWorkflowAction(WorkflowSchemaId.Value));
        }

        #endregion

        /// <summary>
        /// Only the Created status matters here: the page is fully reloaded at the edit route for
        /// the current schema id.
        /// </summary>
        private void HandleUpdateWorkflowExecutingStatusAction(UpdateWorkflowExecutingStatusAction action) {
			if (action.Status != WorkflowStatuses.Created) {
				return;
			}
		
			NavigationManager.NavigateTo(
			  $"/WorkflowSchemas/Edit/{WorkflowSchemaId!.Value}", forceLoad: true);
		}

		/// <summary>
		/// On Submit the current state is saved as an edit with Run set, so saving and running
		/// share one action; Cancel or any other result does nothing.
		/// </summary>
		private async void HandleRunUnsavedWorkflowAttemptAction(RunUnsavedWorkflowAttemptAction action) {
			if (!action.HasUnsavedChanges) {
				return;
			}

			ModalDialogReference modalDialog = ModalDialogService.Show(new ModalDialogParameters {
				Title = Localizer["Logs_Message"],
				Message = Localizer["WorkflowContainsUnsavedChangesMessage"],
				Type = ModalDialogType.SubmitCancelButtons,
			});

			ModalDialogResult result = await modalDialog.Result!;
			if (result.ClickedButton == ModalDialogClickedButtonResult.Submit) {
				var updateModel = CreateUpdateActionModel<WorkflowModelEdit>() with {
					Id = WorkflowSchemaId!.Value
				};
				var updateAction = new UpdateWorkflowAction(updateModel, Run: true);
				Dispatcher.Dispatch(updateAction);
			}
		}

		/// <summary>
		/// Without unsaved changes navigation always proceeds. If the flag is already set and the
		/// status is not Created, the default branch lets navigation through with no dialog.
		/// </summary>
		private async ValueTask OnLocationChanging(LocationChangingContext context) {
			if (!SequenceState.Value.HasChanges) {
				return;
			}

			switch (SequenceState.Value.WorkflowStatus) {
				// A running workflow gets the loss-warning dialog rather than the save dialog.
				case WorkflowStatuses.InProcess when !FirstCallOnLocationChanging:
                    await ModalDialogForLosingChangesAsync(context);
					break;
				case WorkflowStatuses.Created when FirstCallOnLocationChanging:
					// Cancels navigation back to the page captured on first render and re-arms the
					// browser prompt.
					if (CurrentUrl.EndsWith(context.TargetLocation, StringComparison.OrdinalIgnoreCase)) {
						context.PreventNavigation();
						await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
					}
					break;
                default:
					if (!FirstCallOnLocationChanging)
					{
                        await ModalDialogForSavingAsync(context);
                    }					
					break;
            }
		}

        /// <summary>
        /// Disarms the browser prompt once the user answers, so an allowed navigation does not
        /// raise a second beforeunload confirmation.
        /// </summary>
        async Task ModalDialogForSavingAsync(LocationChangingContext context)
        {
            FirstCallOnLocationChanging = true;
            ModalDialogReference modalDialog = ModalDialogService.Show(new ModalDialogParameters
            {
                Title = Localizer["Logs_Message"],
                Message = Localizer["WorkflowContainsUnsavedChangesMessage"],
                Type = ModalDialogType.SubmitCancelButtons,
            });
            ModalDialogResult result = await modalDialog.Result!;

            await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, false);
            // Submit saves and lets navigation continue; Cancel also lets it continue but skips
            // saving.
            if (result.ClickedButton == ModalDialogClickedButtonResult.Submit) {
                OnSaveSchemaClick();
            } else if (result.ClickedButton == default) {
                context.PreventNavigation();
                FirstCallOnLocationChanging = false;
				await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
            }
        }

        /// <summary>
        /// Same flow as ModalDialogForSavingAsync, but nothing is saved: Submit accepts losing
        /// changes, while Cancel or a default result keeps the user on the page.
        /// </summary>
        async Task ModalDialogForLosingChangesAsync(LocationChangingContext context) {
            FirstCallOnLocationChanging = true;
            ModalDialogReference modalDialog = ModalDialogService.Show(new ModalDialogParameters {
				Title = Localizer["Logs_Message"],
				Message = Localizer["WorkflowContainsUnsavedChangesLossMessage"],
				Type = ModalDialogType.SubmitCancelButtons,
			});
			ModalDialogResult result = await modalDialog.Result!;

			await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, false);
			if (result.ClickedButton == ModalDialogClickedButtonResult.Cancel || result.ClickedButton == default) {
				context.PreventNavigation();
				FirstCallOnLocationChanging = false;
				await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
			}
		}

		protected override ValueTask DisposeAsyncCore(bool disposing) {
			// Removes the location-changing handler so it no longer runs after the component is
			// gone.
			registration?.Dispose();
			return base.DisposeAsyncCore(disposing);
		}

		#region Layout

		/// <summary>
		/// Sequence numbers are fixed literals, so the diff stays stable across renders; each
		/// button gets one outer number, and AddFormButton numbers its own content inside a region.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			builder.OpenElement(0, "header");
			builder.AddAttribute(1, "class", "workflow-form row");
			builder.AddAttribute(2, CssScope);

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "col-12 d-flex flex-column flex-lg-row justify-content-between");
			builder.AddAttribute(5, CssScope);

			builder.OpenElement(6, "span");
			builder.AddAttribute(7, "class", "workflow-form__title fs-3 fw-bold me-5");
			builder.AddAttribute(8, CssScope);
			builder.AddContent(9, FormState.Value.Name);
			builder.CloseElement();

			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "d-flex flex-column flex-sm-row gap-3");
			builder.AddAttribute(12, CssScope);

			// The Stop and Save buttons share the save-button style classes; only their handler,
			// disabled rule, icon and label differ.
			AddFormButton(builder, 13,
				"workflow-form__run-btn btn rounded-2 d-flex align-items-center gap-2",
				OnRunSchemaClick, IsRunDisabled,
				"workflow-form__run-icon object-fit-contain", "Play.svg", "Run workflow",
				"workflow-form__run-label text-light", Localizer["Execute_Workflow_Button"]);

			AddFormButton(builder, 14,
				"workflow-form__save-btn btn rounded-2 d-flex align-items-center gap-2",
				OnStopSchemaClick, IsStopDisabled,
				"workflow-form__save-icon object-fit-contain", "Stop.svg", "Stop workflow",
				"workflow-form__save-label", Localizer["Stop_Link"]);

			// Save and Settings pass null, so they never get a disabled attribute and stay
			// clickable.
			AddFormButton(builder, 15,
				"workflow-form__save-btn btn rounded-2 d-flex align-items-center gap-2",
				OnSaveSchemaClick, null,
				"workflow-form__save-icon object-fit-contain", "Save.svg", "Save workflow",
				"workflow-form__save-label", Localizer["Save_Button"]);

			// No label arguments, so this button shows only the icon.
			AddFormButton(builder, 16,
				"workflow-form__settings-btn btn rounded-2 p-1",
				OnShowSettingsModalClick, null,
				"workflow-form__settings-icon object-fit-contain", "Gear.svg", "Settings button");

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<WorkflowFormModal>(17);
			builder.CloseComponent();

			// Emitted last, after the modal component, as raw markup carrying the scope attribute.
			builder.AddMarkupContent(18, UnloadGuardScript);
		}

		private void AddFormButton(
			RenderTreeBuilder builder,
			int sequence,
			string buttonClass,
			Action onClick,
			bool? disabled,
			string iconClass,
			string iconName,
			string iconAlt,
			string? labelClass = null,
			string? label = null) {
			// The region scopes sequence numbers 0–13 below, so all four buttons can reuse them
			// without clashing.
			builder.OpenRegion(sequence);

			builder.OpenElement(0, "button");
			builder.AddAttribute(1, "class", buttonClass);
			builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
			// Null means the attribute is left out entirely; a bool value sets or clears the
			// disabled attribute.
			if (disabled.HasValue) {
				builder.AddAttribute(3, "disabled", disabled.Value);
			}
			builder.AddAttribute(4, CssScope);

			builder.OpenElement(5, "img");
			builder.AddAttribute(6, "class", iconClass);
			// AddAutoVersion appends a content-based version query string so browsers refetch the
			// icon when the file changes.
			builder.AddAttribute(7, "src", FileVersionProvider.AddAutoVersion(IconFolder + iconName));
			builder.AddAttribute(8, "alt", iconAlt);
			builder.AddAttribute(9, CssScope);
			builder.CloseElement();

			// A label is added only when text is supplied; labelClass is ignored otherwise.
			if (label is not null) {
				builder.OpenElement(10, "span");
				builder.AddAttribute(11, "class", labelClass);
				builder.AddAttribute(12, CssScope);
				builder.AddContent(13, label);
				builder.CloseElement();
			}

			builder.CloseElement();

			builder.CloseRegion();
		}

		#endregion
	}
}
