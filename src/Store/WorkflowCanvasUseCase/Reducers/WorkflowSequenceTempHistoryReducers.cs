/*
 * Applies snapshots from canvas history actions to the workflow store.
 */
using Fluxor;
using Master.Services.WorkflowsUI.Diagram;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceTempHistoryReducers
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceWorkflowCanvasStateUpdateAction(WorkflowSequenceState state,
        WorkflowCanvasActions.WorkflowCanvasStateUpdateAction action)
    {
        // Undo and redo replace the whole state with the snapshot carried by the action.
        switch (action.Action)
        {
            // Removing nodes or links, moving nodes, adding nodes or links and updating nodes all
            // take the action's State unchanged.
            case DiagramAction.RemoveNode:
            case DiagramAction.RemoveLink:
            case DiagramAction.UpdateNodePosition:
            case DiagramAction.AddNode:
                return action.State;
            case DiagramAction.AddLink:
                return action.State;
            case DiagramAction.UpdateNode:
                return action.State;
        }

        // Any other DiagramAction leaves the current state unchanged.
        return state;
    }
}
