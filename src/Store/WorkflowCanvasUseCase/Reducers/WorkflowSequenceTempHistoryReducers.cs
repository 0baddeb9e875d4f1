using Fluxor;
using Master.Services.WorkflowsUI.Diagram;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceTempHistoryReducers
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceWorkflowCanvasStateUpdateAction(WorkflowSequenceState state,
        WorkflowCanvasActions.WorkflowCanvasStateUpdateAction action)
    {
        // Only AddNode, AddLink and UpdateNode replace the whole state with the snapshot carried
        // by the action; every other diagram action leaves the state unchanged.
        switch (action.Action)
        {
            case DiagramAction.AddNode:
                return action.State;
            case DiagramAction.AddLink:
                return action.State;
            case DiagramAction.UpdateNode:
                return action.State;
        }

        return state;
    }
}
