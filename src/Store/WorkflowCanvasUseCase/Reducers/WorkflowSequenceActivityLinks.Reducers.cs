/*
 * Records that an activity takes part in a link by adding one ActivityLinkState join entry, built
 * from the action's activity id and link id, to ActivityLinksContainer, leaving every other
 * container as it was.
 */
using Fluxor;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceActivityLinkReducers
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceAddActivityLinkAction(
        WorkflowSequenceState state, WorkflowCanvasActions.AddActivityLinkAction action)
    {
        var activityLinkState = new ActivityLinkState(action.ActivityId, action.LinkId);
        
        var updateActivityLinksContainer = state.ActivityLinksContainer.Add(activityLinkState);

        return state with
        {
            ActivityLinksContainer = updateActivityLinksContainer,
        };
    }
}
