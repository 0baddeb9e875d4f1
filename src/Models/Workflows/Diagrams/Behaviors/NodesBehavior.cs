/*
 * Turns the removal of an activity node from the diagram into Fluxor cascade-removal actions on
 * the workflow sequence state. The constructor subscribes to the diagram's node-removed event and
 * Dispose unsubscribes. The handler looks up the removed activity in the current state before
 * deciding what to dispatch.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Behaviors;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Fluxor;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using EVVIVIO.Master.Workflows.Activities;
using System;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public sealed class NodesBehavior : Behavior
{
    private readonly IDispatcher _dispatcher;

    private readonly IState<WorkflowSequenceState> _state;

    public NodesBehavior(Diagram diagram, IDispatcher dispatcher, IState<WorkflowSequenceState> state)
      : base(diagram)
    {
        _dispatcher = dispatcher;
        _state = state;
        base.Diagram.Nodes.Removed += new Action<NodeModel>(this.Nodes_OnRemoved);
    }

    private void Nodes_OnRemoved(NodeModel arg)
    {
        // Nodes that are not activity nodes are ignored.
        if (!(arg is ActivityNodeModelBase activityNodeModelBase))
            return;
        Master.Store.WorkflowCanvasUseCase.Models.ActivityState byKey = this._state.Value.ActivitiesContainer.GetByKey(activityNodeModelBase.ActivityId);
        // Nothing is dispatched if the activity is absent from state or is the start activity.
        if (byKey == null || byKey.UniqueName == typeof (StartActivity).FullName)
            return;
        // For a parallel execution activity, each parameter stored as ChildTaskInfo dispatches a
        // removal of its child task, passing false. These child removals are dispatched before the
        // parent's own removal. Parameter ids with no entry in ParametersContainer are skipped.
        if (byKey.UniqueName == typeof (ParallelExecutionActivity).FullName)
        {
            foreach (Guid parameterId in byKey.ParameterIds)
            {
                Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState activityParameterState;
                if (this._state.Value.ParametersContainer.ById.TryGetValue(parameterId, out activityParameterState) && activityParameterState is Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState.ChildTaskInfo childTaskInfo)
                    this._dispatcher.Dispatch(new Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions.CascadeRemoveActivityByIdAction(childTaskInfo.ChildTaskGuid, false));
            }
        }
        // Dispatched with true for every activity that gets past the checks above, including the
        // parallel execution activity itself.
        this._dispatcher.Dispatch(new Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions.CascadeRemoveActivityByIdAction(activityNodeModelBase.ActivityId, true));
    }

    public override void Dispose() => base.Diagram.Nodes.Removed -= new Action<NodeModel>(this.Nodes_OnRemoved);
}
