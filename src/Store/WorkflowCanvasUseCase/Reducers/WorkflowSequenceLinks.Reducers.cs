/*
 * Fluxor reducers that keep LinksContainer and the activity-to-link join entries in
 * ActivityLinksContainer in step when links are added, removed or re-pointed. Each reducer returns
 * a copy made with `with` that replaces only the containers it touches. Every reducer here sets
 * HasChanges on the incoming state object before building the copy, so the flag is set even where
 * an early return hands back the state unchanged. Join entries are keyed by ActivityLinkStateKey,
 * which pairs an activity id with a link id.
 */
using Fluxor;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceLinksReducer
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceAddLinkAction(
        WorkflowSequenceState state, WorkflowCanvasActions.AddLinkAction action)
    {
        state.HasChanges = true;
        
        var updatedLinksContainer = state.LinksContainer.Add(action.LinkState);
        // Only the source activity gets a join entry here; no entry keyed by the target activity
        // is added by this reducer.
        var updatedActivityLinksContainer = state.ActivityLinksContainer.AddRange([ 
            new ActivityLinkState (action.LinkState.SourceId, action.LinkState.Id) 
        ]);
        
        return state with
        {
            LinksContainer = updatedLinksContainer,
            ActivityLinksContainer = updatedActivityLinksContainer
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceRemoveLinkAction(
        WorkflowSequenceState state, WorkflowCanvasActions.RemoveLinkAction action)
    {
        state.HasChanges = true;
        
        var linkExists = state.LinksContainer.ById.TryGetValue(action.Id, out var linkState);

        if (!linkExists || linkState == null)
        {
            return state;
        }

        // A link can have up to two join entries, one per end, keyed by (SourceId, link id) and
        // (TargetId, link id); both are looked up so that whichever are present leave together
        // with the link.
        var sourceActivityLinkStateKey = new ActivityLinkStateKey(linkState.SourceId, linkState.Id);
        var targetActivityLinkStateKey = new ActivityLinkStateKey(linkState.TargetId, linkState.Id);

        var keys = new List<ActivityLinkState>(2);
        
        var sourceExists = state.ActivityLinksContainer.ById.TryGetValue(sourceActivityLinkStateKey, out var sourceActivityLinkState);
        if (sourceExists && sourceActivityLinkState != null)
        {
            keys.Add(sourceActivityLinkState);
        }

        var targetExists = state.ActivityLinksContainer.ById.TryGetValue(targetActivityLinkStateKey, out var targetActivityLinkState);
        if (targetExists && targetActivityLinkState != null)
        {
            keys.Add(targetActivityLinkState);
        }

        return state with
        {
            LinksContainer = state.LinksContainer.Remove(linkState),
            ActivityLinksContainer = state.ActivityLinksContainer.RemoveRange(keys.ToArray()),
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkRemoveLinksAction(
        WorkflowSequenceState state, WorkflowCanvasActions.BulkRemoveLinksAction action)
    {
        state.HasChanges = true;

        // Only LinksContainer is pruned by id; join entries in ActivityLinksContainer that name
        // these links are left in place.
        return state with
        {
            LinksContainer = state.LinksContainer.RemoveRangeById(action.Links.ToArray()),
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceUpdateLinkSourceAction(
        WorkflowSequenceState state, WorkflowCanvasActions.UpdateLinkSourceAction action)
    {
        state.HasChanges = true;
        
        var exist = state.LinksContainer.ById.TryGetValue(action.Id, out var linkState);
        if (!exist || linkState == null)
        {
            return state;
        }

        // The link keeps its id and target fields, so Replace updates the same entry; only the
        // three source fields change, and join entries keyed by the old SourceId are not touched
        // here.
        return state with
        {
            LinksContainer = state.LinksContainer.Replace(linkState with
            {
                SourceId = action.SourceGuid,
                SourcePortId = action.SourcePortGuid,
                SourcePort = action.SourcePortName,
            })
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceUpdateLinkTargetAction(
        WorkflowSequenceState state, WorkflowCanvasActions.UpdateLinkTargetAction action)
    {
        state.HasChanges = true;
        
        var exist = state.LinksContainer.ById.TryGetValue(action.Id, out var linkState);
        if (!exist || linkState == null)
        {
            return state;
        }

        // Mirror of the source update: only TargetId, TargetPortId and TargetPort change.
        return state with
        {
            LinksContainer = state.LinksContainer.Replace(linkState with
            {
                TargetId = action.TargetGuid,
                TargetPortId = action.TargetPortGuid,
                TargetPort = action.TargetPortName,
            })
        };
    }
}
