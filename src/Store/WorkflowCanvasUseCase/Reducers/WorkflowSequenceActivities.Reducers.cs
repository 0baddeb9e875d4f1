using Fluxor;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceActivitiesReducers
{
    /// <summary>
    /// Updates the position of an activity in the workflow sequence state.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceUpdateActivityPositionAction(
        WorkflowSequenceState state, WorkflowCanvasActions.UpdateActivityPositionAction action)
    {
        // The indexer throws when the id is missing, so this reducer assumes the activity is
        // already in the state. A move does not set HasChanges.
        var activityState = state.ActivitiesContainer.ById[action.ActivityId];
        var updatedActivityState = activityState with { Position = action.NewPosition };
        var updatedActivitiesContainer = state.ActivitiesContainer.Replace(updatedActivityState);

        return state with
        {
            ActivitiesContainer = updatedActivitiesContainer
        };
    }

    /// <summary>
    /// Fully updates an activity in the workflow sequence state, but only if it exists within it.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceFullUpdateActivityAction(
        WorkflowSequenceState state, WorkflowCanvasActions.FullUpdateActivityAction action)
    {
        // An unknown activity leaves the state untouched and HasChanges unset.
        var activityExists = state.ActivitiesContainer.ById.TryGetValue(action.Activity.Id, out _);

        if (!activityExists)
        {
            return state;
        }
        
        // This writes to the incoming state object, and the with-copy below inherits the true
        // value.
        state.HasChanges = true;

        return state with
        {
            ActivitiesContainer = state.ActivitiesContainer.Replace(action.Activity),
        };
    }

    /// <summary>
    /// Removes an activity from the workflow sequence state.
    /// </summary>
    /// <param name="state">Reduced state</param>
    /// <param name="action">Invoked action</param>
    /// <returns>New workflow state</returns>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceCascadeRemoveActivityAction(
        WorkflowSequenceState state, WorkflowCanvasActions.CascadeRemoveActivityAction action)
    {
        // HasChanges is set before any lookup. The indexer lookups below throw if a parameter or
        // port id listed on the activity is missing from its container.
        state.HasChanges = true;
              
        var updatedActivitiesContainer = state.ActivitiesContainer.Remove(action.Activity);

        var updatedParametersContainer = state.ParametersContainer
            .RemoveRange(action.Activity.ParameterIds.Select(x => state.ParametersContainer.ById[x]).ToArray());

        var updatedPortsContainer = state.PortsContainer
            .RemoveRange(action.Activity.PortIds.Select(x => state.PortsContainer.ById[x]).ToArray());

        var activityLinksToRemove = new List<ActivityLinkState>();
        var linksToRemove = new List<LinkState>();
        
        // Join entries whose key names this activity are collected, then those that the other
        // ends hold for the same links.
        foreach (var activityLink in state.ActivityLinksContainer.ById.Where(activityLink => 
                     activityLink.Key.ActivityId == action.Activity.Id))
        {
            activityLinksToRemove.Add(activityLink.Value);
            // Every link in the join table must also exist in LinksContainer, or this indexer
            // throws.
            linksToRemove.Add(state.LinksContainer.ById[activityLink.Key.LinkId]);
        }
        
        activityLinksToRemove.AddRange(state.ActivityLinksContainer.ById.Values.Where(al => al.ActivityId != action.Activity.Id && linksToRemove.Any(l => l.Id == al.LinkId)));
        var updatedActivityLinksContainer = state.ActivityLinksContainer.RemoveRange(activityLinksToRemove.ToArray());
        var updatedLinksContainer = state.LinksContainer.RemoveRange(linksToRemove.ToArray());

        // Result ids missing from the container are skipped here rather than throwing, unlike
        // parameters and ports.
        var resultStates = state.ResultContainer.ById
            .Where(r => action.Activity.ResultIds.Contains(r.Key))
            .Select(kv => kv.Value);

        var updatedResultContainer = state.ResultContainer.RemoveRange(resultStates.ToArray());
        
        return state with
        {
            ActivitiesContainer = updatedActivitiesContainer,
            ParametersContainer = updatedParametersContainer,
            PortsContainer = updatedPortsContainer,
            ActivityLinksContainer = updatedActivityLinksContainer,
            LinksContainer = updatedLinksContainer,
            ResultContainer = updatedResultContainer,
        };
    }

    /// <summary>
    /// Removes an activity by its ID from the workflow sequence state, but only if it exists within it.
    /// </summary>
    /// <param name="state">The current state of the workflow sequence.</param>
    /// <param name="action">The action containing the activity ID to remove.</param>
    /// <returns>A new workflow state with the specified activity removed, or the original state if the activity is not found.</returns>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceCascadeRemoveActivityByIdAction(
        WorkflowSequenceState state, WorkflowCanvasActions.CascadeRemoveActivityByIdAction action)
    {
        // HasChanges is set even when the activity is not found and the original state is
        // returned.
        state.HasChanges = true;
        
        var activityState = state.ActivitiesContainer.GetByKey(action.ActivityId);
        
        if (activityState is null)
        {
            return state;
        }
        
        // Reuses the cascading removal, so parameters, ports, links and results go with the
        // activity.
        return ReduceCascadeRemoveActivityAction(state, 
            new WorkflowCanvasActions.CascadeRemoveActivityAction(activityState));
    }
    
    /// <summary>
    /// Removes activities from the workflow sequence state that match the range of specified activity IDs.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkRemoveActivityByIdAction(
        WorkflowSequenceState state, WorkflowCanvasActions.BulkRemoveActivityByIdAction action)
    {
        // Only the activity entries are removed. Their parameters, ports, results and links stay
        // in their containers.
        state.HasChanges = true;
        
        var updatedActivitiesContainer = state.ActivitiesContainer.RemoveRangeById(action.ActivityIds.ToArray());

        return state with
        {
            ActivitiesContainer = updatedActivitiesContainer,
        };
    }

    /// <summary>
    /// Applies execution statuses keyed by activity id and skips unknown ids. HasChanges is not
    /// set, because a status update is not an edit.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState ReduceUpdateActivityExecutingStatusAction(
        WorkflowSequenceState state, WorkflowCanvasActions.UpdateActivityExecutingStatusAction action)
    {
        var updatedStates = new List<ActivityState>();

        foreach (var updatedState in action.States)
        {
            var exist = state.ActivitiesContainer.ById.TryGetValue(updatedState.Key, out var activityState);
            
            if (!exist || activityState == null)
            {
                continue;
            }
            
            updatedStates.Add(activityState with { ExecutionStatus = updatedState.Value.Status });
        }

        return state with
        {
            ActivitiesContainer = state.ActivitiesContainer.ReplaceRange(updatedStates),
        };
    }

    /// <summary>
    /// Handles the creation of an activity from a definition and updates the workflow sequence state.
    /// </summary>
    [ReducerMethod]
    public static WorkflowSequenceState AddActivityFromDefinitionAction(
        WorkflowSequenceState state,
        WorkflowCanvasActions.AddActivityFromDefinitionAction action)
    {
        // Adds the activity together with the parameters, ports and results created for it in one
        // step, so none of them exists without the others.
        return state with
        {
            ActivitiesContainer = state.ActivitiesContainer.Add(action.ActivityCreationResult.Activity),
            ParametersContainer = state.ParametersContainer.AddRange(action.ActivityCreationResult.Parameters),
            PortsContainer = state.PortsContainer.AddRange(action.ActivityCreationResult.Ports),
            ResultContainer = state.ResultContainer.AddRange(action.ActivityCreationResult.Results),
            HasChanges = true,
        };
    }
}
