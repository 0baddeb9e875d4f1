/*
 * Attaches a batch of new ports to an existing activity in the workflow store, updating both the
 * port container and the parent's PortIds list.
 */
using Fluxor;
using Master.Store.Models;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Store.WorkflowCanvasUseCase.Reducers;

public static class WorkflowSequencePortsReducers
{
    [ReducerMethod]
    public static WorkflowSequenceState ReduceBulkAddPortsAction(WorkflowSequenceState state,
        WorkflowCanvasActions.BulkAddPortsAction action)
    {
        // The ports are added before the parent is looked up. If the parent is missing, the
        // untouched state is returned, so the new ports are dropped with it.
        EntityContainer<Guid, ActivityPortState> newPortContainer = state.PortsContainer.AddRange(action.Ports);
        ActivityState? entityByKey = state.ActivitiesContainer.GetByKey(action.ParentActivityId);
        if (entityByKey == null)
        {
            return state;
        }
        var newActivity = entityByKey with { PortIds = entityByKey.PortIds.AddRange(action.Ports.Select(p => p.Id)) };

        EntityContainer<Guid, ActivityState> activityContainer = state.ActivitiesContainer.Replace(newActivity);

        return state with { ActivitiesContainer = activityContainer, PortsContainer = newPortContainer };
    }
}
