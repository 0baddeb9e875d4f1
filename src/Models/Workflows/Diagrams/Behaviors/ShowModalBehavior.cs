/*
 * Opens the activity settings modal when an activity node on the diagram is double-clicked. The
 * constructor subscribes to the diagram's double-click event and Dispose unsubscribes. The handler
 * builds the modal model from the current workflow sequence state and dispatches a show action.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Behaviors;
using Blazor.Diagrams.Core.Events;
using Blazor.Diagrams.Core.Models.Base;
using Fluxor;
using Master.Models.Workflows.Diagrams.Models;
using Master.Pages.Workflows.Components.Modal;
using static Master.Store.ModalUseCase.ActivitySettingsModalActions;
using Master.Store.WorkflowCanvasUseCase;
using EVVIVIO.Master.Workflows.Activities;
using System;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public sealed class ShowModalBehavior : Behavior
{
    private readonly IDispatcher _dispatcher;

    private readonly IState<WorkflowSequenceState> _state;

    public ShowModalBehavior(Diagram diagram, IDispatcher dispatcher, IState<WorkflowSequenceState> state)
      : base(diagram)
    {
        base.Diagram.PointerDoubleClick += new Action<Model, PointerEventArgs>(this.OnPointerDoubleClick);
        _dispatcher = dispatcher;
        _state = state;
    }

    public override void Dispose() => base.Diagram.PointerDoubleClick -= new Action<Model, PointerEventArgs>(this.OnPointerDoubleClick);

    private void OnPointerDoubleClick(Model model, PointerEventArgs e)
    {
        if (!(model is ActivityNodeModelBase activityNodeModelBase))
            return;
        Master.Store.WorkflowCanvasUseCase.Models.ActivityState byKey = _state.Value.ActivitiesContainer.GetByKey(activityNodeModelBase.ActivityId);
        // Activities missing from state, start activities and parallel execution activities open
        // no modal.
        if (byKey == null || byKey.UniqueName == typeof (StartActivity).FullName || byKey.UniqueName == typeof (ParallelExecutionActivity).FullName)
            return;
        // The modal model is filled from the store by activity id, not from the node model that
        // was clicked.
        WorkflowModal.ActivityModel activityModel = WorkflowModal.ActivityModel.SaturateFromState(byKey.Id, _state.Value);
        _dispatcher.Dispatch(new Master.Store.ModalUseCase.ActivitySettingsModalActions.ShowModalAction(activityModel));
    }
}
