#region Usings

using AutoMapper;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Pages.Common.ModalDialog;
using Master.Pages.Common.ModalDialog.Parametrs;
using Master.Pages.Common.ModalDialog.Services;
using Master.Shared;
using Master.Store.WorkflowCanvasUseCase;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Master.Store.WorkflowFormUseCase;
using static Master.Store.WorkflowFormUseCase.WorkflowFormActions;
using static Master.Store.WorkflowGridUseCase.WorkflowGridActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

#endregion

namespace Master.Pages.Workflows.Components.DiagramForm;

/// <summary>
/// Represents a workflow form component.
/// </summary>
public sealed partial class WorkflowForm : FluxorComponent
{
	#region Parameters

	/// <summary>
	/// Gets or sets the ID of the workflow schema.
	/// </summary>
	[CascadingParameter]
	public long? WorkflowSchemaId { get; set; }

	#endregion

	#region Fields

	/// <summary>
	/// Registration for location changing event.
	/// </summary>
	private IDisposable registration;

	/// <summary>
	/// Indicates whether the location changing event is being triggered for the first time.
	/// </summary>
	private bool FirstCallOnLocationChanging;

	/// <summary>
	/// Represents the current URL.
	/// </summary>
	private string CurrentUrl = string.Empty;

	#endregion

	#region Injected Dependencies

	/// <summary>
	/// Gets or sets the <see cref="IMapper"/> for mapping objects.
	/// </summary>
	[Inject]
	private IMapper Mapper
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets the dispatcher.
	/// </summary>
	[Inject]
	private IDispatcher Dispatcher { get; set; }

	/// <summary>
	/// Gets or sets the state of the workflow sequence.
	/// </summary>
	[Inject]
	private IState<WorkflowSequenceState> SequenceState { get; set; }

	/// <summary>
	/// Gets or sets the state of the form.
	/// </summary>
	[Inject]
	private IState<WorkflowFormState> FormState { get; set; }

	/// <summary>
	/// Gets or sets the string localizer.
	/// </summary>
	[Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; }

	/// <summary>
	/// Gets or sets the navigation manager.
	/// </summary>
	[Inject]
	private NavigationManager NavigationManager { get; set; }

	/// <summary>
	/// Gets or sets the modal dialog service.
	/// </summary>
	[Inject]
	private IModalDialogService ModalDialogService { get; set; }

	/// <summary>
	/// Gets or sets the JavaScript runtime used for invoking JavaScript interop methods.
	/// </summary>
	[Inject]
	private IJSRuntime JSRuntime { get; set; }

	/// <summary>
	/// Gets or sets the file version provider.
	/// </summary>
	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }

	#endregion

	#region Private Methods

	/// <summary>
	/// Creates an update action model based on the workflow form state.
	/// </summary>
	/// <typeparam name="TModel">The type of the update action model.</typeparam>
	/// <returns>The update action model.</returns>
	private TModel CreateUpdateActionModel<TModel>() where TModel : WorkflowModel, new()
	{
		var model = new TModel
		{
			Name = FormState.Value.Name,
			Description = FormState.Value.Description,
			AccessGroupId = FormState.Value.AccessGroupId,
			ActivitySequence = AssembleFromState()
		};

		return model;
	}

	/// <summary>
	/// Assembles the activity sequence model from the state.
	/// </summary>
	/// <returns>The assembled activity sequence model.</returns>
	private ActivitySequenceModel AssembleFromState()
	{
		var result = new ActivitySequenceModel
		{
			Activities = AssembleActivities(),
			Connections = AssembleConnections(),
			Parameters = AssembleParameters()
		};
		return result;
	}

	/// <summary>
	/// Assembles a list of ActivityConnectionModel objects representing the connections between activities.
	/// </summary>
	/// <returns>The list of ActivityConnectionModel objects.</returns>
	private List<ActivityConnectionModel> AssembleConnections()
	{
		// Ids whose lookup returns null are skipped. The link id is written both to the connection
		// and to its canvas metadata.
		var result = SequenceState.Value.LinksContainer.Ids
			.Select(lId => SequenceState.Value.LinksContainer.GetByKey(lId))
			.Where(x => x is not null)
			.Select(l => new ActivityConnectionModel()
			{
				Id = l.Id,
				SourceId = l.SourceId,
				TargetId = l.TargetId,
				SourcePort = l.SourcePort,
				TargetPort = l.TargetPort,
				Metadata = new ConnectionMetadata()
				{
					Link = new ConnectionCanvasMetadata()
					{
						Id = l.Id,
						SourcePortId = l.SourcePortId,
						TargetPortId = l.TargetPortId
					}
				}
			})
			.ToList();
		return result;
	}

	/// <summary>
	/// Assembles the activity models for the sequence.
	/// </summary>
	/// <returns>The assembled list of activity models.</returns>
	private List<ActivityModel> AssembleActivities()
	{
		var result = new List<ActivityModel>();
		// A reference to a missing parameter, result or port is dropped instead of failing the
		// whole save.
		foreach (var (activityId, activityState) in SequenceState.Value.ActivitiesContainer.ById)
		{
			var parameters = activityState.ParameterIds
				.Select(pId => SequenceState.Value.ParametersContainer.GetByKey(pId))
				.Where(x => x is not null)
				.Select(p => p.ToActivityParameter())
				.ToList();

			var results = activityState.ResultIds
				.Select(rId => SequenceState.Value.ResultContainer.GetByKey(rId))
				.Where(x => x is not null)
				.Select(r => new ActivityResult(r.Name, r.Type, r.Value))
				.ToList();

			var ports = activityState.PortIds
				.Select(pId => SequenceState.Value.PortsContainer.GetByKey(pId))
				.Where(x => x is not null)
				.Select(p => (ActivityPortMetadata)p)
				.ToList();

			var metadata = new ActivityMetadata
			{
				Block = new ActivityCanvasMetadata()
				{
					Id = activityState.Id,
					CoordinateX = (float)activityState.Position.CoordinateX,
					CoordinateY = (float)activityState.Position.CoordinateY,
					Ports = ports,
					IsHidden = activityState.IsHidden
				},
			};

			var activity = new ActivityModel
			{
				Id = activityId,
				Name = activityState.Name,
				Description = activityState.Description,
				UniqueName = activityState.UniqueName,
				Parameters = parameters,
				Results = results,
				Metadata = metadata
			};
			result.Add(activity);
		}

		return result;
	}

	/// <summary>
	/// Assembles the list of activity parameters from the form state.
	/// </summary>
	/// <returns>The list of activity parameters.</returns>
	private List<ActivityParameter> AssembleParameters()
	{
		// Workflow-level parameters come from the form state, while activity parameters come from
		// the sequence state.
		var result = FormState.Value.Parameters.Select(x => x.ToActivityParameter()).ToList();
		return result;
	}

	#endregion

	#region Event handlers

	/// <summary>
	/// Initializes the component and subscribes to actions.
	/// </summary>
	protected override void OnInitialized()
	{
		base.OnInitialized();

		SubscribeToAction<UpdateWorkflowExecutingStatusAction>(HandleUpdateWorkflowExecutingStatusAction);
		SubscribeToAction<RunUnsavedWorkflowAttemptAction>(HandleRunUnsavedWorkflowAttemptAction);
	}

	/// <summary>
	/// Called after the component has rendered.
	/// </summary>
	/// <param name="firstRender">Indicates whether it is the first render.</param>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// The handler is registered on the first render only and disposed in Dispose.
			// Registering it on later renders would stack handlers and lose the earlier
			// registrations.
			registration = NavigationManager.RegisterLocationChangingHandler(OnLocationChanging);
			// The URL is captured once, at first render. The Draft case in OnLocationChanging
			// compares targets against it to detect navigation back to this same page.
			CurrentUrl = NavigationManager.Uri;
		}

		// This runs after every render, so the page's hasChanges and modalRedirect globals always
		// follow the current HasChanges value. The beforeunload listener in the markup reads them
		// to decide whether to warn.
		await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
		await base.OnAfterRenderAsync(firstRender);
	}

	/// <summary>
	/// Event handler for the click event of the save schema button.
	/// </summary>
	private void OnSaveSchemaClick()
	{
		// The critical-error flag is cleared before validation, so a save attempt re-enables Run
		// and Stop even when the name check fails.
		FormState.Value.CriticalErrorOccurred = false;
		if (string.IsNullOrWhiteSpace(FormState.Value.Name))
		{
			Dispatcher.Dispatch(new ShowModalDialogAction(Localizer["WorkflowNameRequiredMessage"]));
			return;
		}

		if (WorkflowSchemaId.HasValue)
		{
			// An existing schema is updated with its id attached. Without an id a new workflow is
			// created instead.
			var action = new UpdateWorkflowAction(CreateUpdateActionModel<WorkflowModelEdit>() with{Id = WorkflowSchemaId.Value});
			Dispatcher.Dispatch(action);
		}
		else
		{
			var action = new WorkflowCanvasActions.CreateWorkflowAction(CreateUpdateActionModel<WorkflowModelNew>());
			Dispatcher.Dispatch(action);
		}

	}

	/// <summary>
	/// Event handler for the click event of the run schema button.
	/// </summary>
	private void OnRunSchemaClick()
	{
		if (SequenceState.Value.HasChanges)
		{
			// With unsaved changes the workflow is not run directly. The dispatched action comes
			// back to HandleRunUnsavedWorkflowAttemptAction, which asks the user to save first.
			Dispatcher.Dispatch(new RunUnsavedWorkflowAttemptAction(SequenceState.Value.HasChanges));
		}
		else
		{
			// When there are no changes the run uses WorkflowSchemaId.Value. IsRunDisabled keeps
			// the button off while the id is null.
			Dispatcher.Dispatch(new RunWorkflowByIdAction(WorkflowSchemaId.Value));
		}
	}

	/// <summary>
	/// Handles the click event of the show settings modal button.
	/// </summary>
	private void OnShowSettingsModalClick()
	{
		// A null description is sent as an empty string to the settings modal.
		Dispatcher.Dispatch(new ShowSettingsModal(FormState.Value.Name, FormState.Value.Description ?? string.Empty, FormState.Value.AccessGroupId, FormState.Value.Parameters));
	}

	/// <summary>
	/// Run is off with no saved schema, after a critical error, or while the workflow is executing.
	/// </summary>
	private bool IsRunDisabled => !WorkflowSchemaId.HasValue || FormState.Value.CriticalErrorOccurred || SequenceState.Value.WorkflowStatus ==  WorkflowStatuses.Executing;

	/// <summary>
	/// Stop is enabled only for a saved schema that is currently executing and has no critical
	/// error.
	/// </summary>
	private bool IsStopDisabled => !WorkflowSchemaId.HasValue || FormState.Value.CriticalErrorOccurred || SequenceState.Value.WorkflowStatus != WorkflowStatuses.Executing;

	/// <summary>
	/// Executes the "OnStopSchemaClick" action.
	/// </summary>
	private void OnStopSchemaClick()
	{
		if (!WorkflowSchemaId.HasValue)
		{
			return;
		}

		Dispatcher.Dispatch(new StopWorkflowAction(WorkflowSchemaId.Value));
	}

	/// <summary>
	/// Handles the UpdateWorkflowExecutingStatusAction.
	/// </summary>
	/// <param name="action">The action to handle.</param>
	private void HandleUpdateWorkflowExecutingStatusAction(UpdateWorkflowExecutingStatusAction action)
	{
		if (action.Status == WorkflowStatuses.Draft)
		{
			// Passing true forces a full page reload, so the editor reloads once the status
			// returns to Draft.
			NavigationManager.NavigateTo($"/WorkflowSchemas/Edit/{WorkflowSchemaId.Value}", true);
		}
	}

	/// <summary>
	/// Handles the action of attempting to run a workflow that contains unsaved changes.
	/// </summary>
	/// <param name="action">The action object.</param>
	private async void HandleRunUnsavedWorkflowAttemptAction(RunUnsavedWorkflowAttemptAction action)
	{
		if (!action.HasUnsavedChanges)
		{
			return;
		}

		var parametrs = new ModalDialogParameters()
		{
			Title = Localizer["Logs_Message"],
			Message = Localizer["WorkflowContainsUnsavedChangesMessage"],
			Type = ModalDialogType.SubmitCancelButtons
		};

		var modelReference = ModalDialogService.Show(parametrs);
		var clickedButton = await modelReference.Result;
		if (clickedButton.ClickedButton == ModalDialog.ModalDialogClickedButtonResult.Submit)
		{
			var model = CreateUpdateActionModel<WorkflowModelEdit>();
			// The second argument true marks an update started from a run attempt, as opposed to a
			// plain save. This handler uses WorkflowSchemaId.Value, so it needs a schema id to be
			// present.
			var action2 = new UpdateWorkflowAction(model with { Id = WorkflowSchemaId.Value }, true);
			Dispatcher.Dispatch(action2);
		}
	}

	/// <summary>
	/// Event handler for location changing.
	/// </summary>
	/// <param name="context">The location changing context.</param>
	private async ValueTask OnLocationChanging(LocationChangingContext context)
	{
		// With no pending changes every navigation is allowed without a prompt.
		if (!SequenceState.Value.HasChanges)
		{
			return;
		}

		switch (SequenceState.Value.WorkflowStatus)
		{
			// The flag is set once a save or loss dialog has been shown for this page. While it
			// stays set, later navigations during execution pass without asking again.
			case WorkflowStatuses.Executing when FirstCallOnLocationChanging:
				break;
			case WorkflowStatuses.Executing:
				await ModalDialogForLosingChangesAsync(context);
				break;
			case WorkflowStatuses.Draft when !FirstCallOnLocationChanging:
				await ModalDialogForSavingAsync(context);
				break;
			// Reached only while the first-call flag is set and the target is the page's own URL
			// (the earlier Draft case catches the unset flag). Navigation is cancelled and the
			// unload guard is re-armed with modalRedirect true.
			case WorkflowStatuses.Draft when CurrentUrl.EndsWith(context.TargetLocation, StringComparison.OrdinalIgnoreCase):
				context.PreventNavigation();
				await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
				break;
			default:
			{
				if (!FirstCallOnLocationChanging)
				{
					await ModalDialogForSavingAsync(context);
				}

				break;
			}
		}
	}

	/// <summary>
	/// Shows a modal dialog for saving changes in a workflow.
	/// </summary>
	/// <param name="context">The location changing context.</param>
	private async Task ModalDialogForSavingAsync(LocationChangingContext context)
	{
		// The flag is set before the dialog opens, so navigations that arrive while it is showing,
		// or after it is answered, do not open a second save prompt.
		FirstCallOnLocationChanging = true;
		var parametrs = new ModalDialogParameters()
		{
			Title = Localizer["Logs_Message"],
			Message = Localizer["WorkflowContainsUnsavedChangesMessage"],
			Type = ModalDialogType.SubmitCancelButtons
		};

		var modelReference = ModalDialogService.Show(parametrs);
		var result = await modelReference.Result;
		// Passing modalRedirect false turns off the browser's beforeunload prompt, so a navigation
		// the user allowed in the dialog does not raise a second native warning.
		await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, false);
		if (result.ClickedButton == ModalDialog.ModalDialogClickedButtonResult.Submit)
		{
			// The save is only dispatched and not awaited, so navigation continues while the
			// update or create action is still pending.
			OnSaveSchemaClick();
		}
		else if (result.ClickedButton == default)
		{
			context.PreventNavigation();
			FirstCallOnLocationChanging = false;
			await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
		}
	}

	/// <summary>
	/// Displays a modal dialog for losing changes and navigates to the target location if changes are discarded.
	/// </summary>
	/// <param name="context">The location changing context.</param>
	private async Task ModalDialogForLosingChangesAsync(LocationChangingContext context)
	{
		FirstCallOnLocationChanging = true;
		var parametrs = new ModalDialogParameters()
		{
			Title = Localizer["Logs_Message"],
			Message = Localizer["WorkflowContainsUnsavedChangesLossMessage"],
			Type = ModalDialogType.SubmitCancelButtons
		};

		var modelReference = ModalDialogService.Show(parametrs);
		var result = await modelReference.Result;
		await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, false);
		// Here Cancel and a closed dialog both keep the user on the page; only Submit accepts
		// losing the changes.
		if (result.ClickedButton == ModalDialog.ModalDialogClickedButtonResult.Cancel || result.ClickedButton == default)
		{
			context.PreventNavigation();
			// Clearing the flag after a refusal means the next navigation during execution shows
			// the loss dialog again instead of passing silently.
			FirstCallOnLocationChanging = false;
			await JSRuntime.InvokeVoidAsync("updateState", SequenceState.Value.HasChanges, true);
		}
	}

	/// <summary>
	/// Disposes the async core of the <see cref="WorkflowForm"/> class.
	/// </summary>
	/// <param name="disposing">A boolean value indicating whether or not the object is being disposed.</param>
	protected override void Dispose(bool disposing)
	{
		// The location-changing handler is unregistered here. The null check covers disposal that
		// happens before the first render.
		registration?.Dispose();
		base.Dispose(disposing);
	}

	#endregion
}
