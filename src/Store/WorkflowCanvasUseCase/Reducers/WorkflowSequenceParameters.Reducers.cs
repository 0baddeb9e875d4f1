/*
 * Fluxor reducers that add, update and remove activity parameters, keeping ParametersContainer and
 * each parent activity's ParameterIds list in step. Parameters live in their own container while
 * the activity holds only their ids, so the add and remove paths update both and replace the
 * activity record. Every reducer depends on the parent activity: when it is missing, the original
 * state is returned and any container built before the check is discarded. None of these reducers
 * sets HasChanges.
 */
using Fluxor;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceParametersReducers
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceAddParameterAction(
        WorkflowSequenceState state, WorkflowCanvasActions.AddParameterAction action)
    {
        // The new container is built before the parent check, but it is kept only if the parent
        // exists; otherwise the early return drops it and the parameter is not added.
        var parameterContainer = state.ParametersContainer.Add(action.Parameter);

        var activitiesState = state.ActivitiesContainer.GetByKey(action.ParentActivityId);
            
        if (activitiesState is null)
        {
            return state;
        }
        
        // The result of ParameterIds.Add goes into a copy of the activity made with `with`, and
        // Replace then stores that copy under the same activity id.
        var updatedActivityState = activitiesState with 
        {
            ParameterIds = activitiesState.ParameterIds.Add(action.Parameter.Id)
        };
            
        var activitiesContainer = state.ActivitiesContainer.Replace(updatedActivityState);

        return state with { 
            ActivitiesContainer = activitiesContainer , 
            ParametersContainer = parameterContainer
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceRemoveParameterAction(
        WorkflowSequenceState state, WorkflowCanvasActions.RemoveParameterAction action)
    {
        // Same order as the add path: the removal from the container is kept only if the parent
        // activity is found.
        var parameterContainer = state.ParametersContainer.Remove(action.Parameter);

        var activitiesState = state.ActivitiesContainer.GetByKey(action.ParentActivityId);
            
        if (activitiesState is null)
        {
            return state;
        }
        
        var updatedActivityState = activitiesState with 
        {
            ParameterIds = activitiesState.ParameterIds.Remove(action.Parameter.Id)
        };
            
        var activitiesContainer = state.ActivitiesContainer.Replace(updatedActivityState);

        return state with { 
            ActivitiesContainer = activitiesContainer , 
            ParametersContainer = parameterContainer
        };
    }

    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkAddParametersAction(
        WorkflowSequenceState state, WorkflowCanvasActions.BulkAddParametersAction action)
    {
        var exists = state.ActivitiesContainer.ById.TryGetValue(action.ParentActivityId, out var activitiesState);
        
        if (!exists || activitiesState is null)
        {
            return state;
        }
        
        // Here the parent check runs first, so nothing is built for a missing parent. Example:
        // adding parameters A and B to an activity whose ParameterIds holds X leaves it holding X,
        // A and B.
        var parameterContainer = state.ParametersContainer.AddRange(action.Parameters.ToList());

        var updatedActivityState = activitiesState with 
        {
            ParameterIds = activitiesState.ParameterIds
                .AddRange(action.Parameters.Select(p => p.Id))
        };
            
        var activitiesContainer = state.ActivitiesContainer.Replace(updatedActivityState);
        
        return state with { 
            ActivitiesContainer = activitiesContainer , 
            ParametersContainer = parameterContainer
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkUpdateParametersAction(
        WorkflowSequenceState state, WorkflowCanvasActions.BulkUpdateParametersAction action)
    {
        // The parent only gates the update: its ParameterIds list is not touched, so ReplaceRange
        // changes parameter values by id and the activity record stays as it is.
        var exists = state.ActivitiesContainer.ById.TryGetValue(action.ParentGuid, out var activityState);
        
        if (!exists || activityState is null)
        {
            return state;
        }

        var updatedParameterContainer = state.ParametersContainer.ReplaceRange(action.Parameters);
        
        return state with 
        { 
            ParametersContainer = updatedParameterContainer
        };
    }
    
    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkRemoveParametersAction(
        WorkflowSequenceState state, WorkflowCanvasActions.BulkRemoveParametersAction action)
    {
        var exists = state.ActivitiesContainer.ById.TryGetValue(action.ParentGuid, out var activityState);
        
        if (!exists || activityState is null)
        {
            return state;
        }

        // The ids leave both places, the activity's ParameterIds list and ParametersContainer, so
        // the two stay in step.
        var updatedActivityState = activityState with
        {
            ParameterIds = activityState.ParameterIds
                .RemoveRange(action.ParameterIds),
        };
        
        var updatedActivityContainer = state.ActivitiesContainer.Replace(updatedActivityState);
        
        var updatedParameterContainer = state.ParametersContainer.RemoveRangeById(action.ParameterIds.ToArray());

        return state with 
        { 
            ActivitiesContainer = updatedActivityContainer,
            ParametersContainer = updatedParameterContainer
        };
    }
}
