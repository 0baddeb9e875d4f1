/*
 * Adds and removes activity results in the store, keeping the result container and the parent
 * activity's ResultIds in step. It also tracks whether the workflow has changes.
 */
using Fluxor;
using Master.Store.Models;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequenceResultsReducers
{
    #region Results

    [ReducerMethod]
    public static WorkflowSequenceState
        ReduceBulkAddResultsAction(WorkflowSequenceState state, WorkflowCanvasActions.BulkAddResultsAction action)
    {
        // The parent written back is the copy carried by the action, not the one in state. Any
        // change made to that activity in state after the action was created is overwritten.
        EntityContainer<Guid, ActivityResultState> newResultContainer =
            state.ResultContainer.AddRange(action.Results);
        EntityContainer<Guid, ActivityState> activityContainer = state
            .ActivitiesContainer.Replace(action.ParentActivity with
                {
                    ResultIds = action.ParentActivity.ResultIds.AddRange(action.Results.Select(p => p.Id))
                }
            );
        return state with { ActivitiesContainer = activityContainer, ResultContainer = newResultContainer };
    }

    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkRemoveResultsAction(WorkflowSequenceState state,
        WorkflowCanvasActions.BulkRemoveResultsAction action)
    {
        // Results are removed by Id only. The same Ids are taken out of the parent's ResultIds so
        // that the activity no longer lists a removed result.
        EntityContainer<Guid, ActivityResultState> removedResults =
            state.ResultContainer.RemoveRangeById(action.Results.Select(s => s.Id).ToArray());
        EntityContainer<Guid, ActivityState> activityContainer = state
            .ActivitiesContainer.Replace(action.ParentActivity with
                {
                    ResultIds = action.ParentActivity.ResultIds.RemoveRange(action.Results.Select(p => p.Id))
                }
            );
        return state with { ActivitiesContainer = activityContainer, ResultContainer = removedResults };
    }

    [ReducerMethod]
    public static WorkflowSequenceState
        ReduceUpdateWorkflowResultAction(WorkflowSequenceState state,
            WorkflowCanvasActions.UpdateWorkflowResultAction action)
    {
        // Any nonzero result marks the workflow as changed: 3 gives HasChanges = true and 0 gives
        // false.
        return state with { HasChanges = action.result != 0 };
    }

    #endregion
}
