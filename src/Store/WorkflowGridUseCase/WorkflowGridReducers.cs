/*
 * Pure reducers that turn fetch and stop actions into new grid state records, never changing the
 * old one. A fetch sets the loading flag and its result replaces the whole list. A stop marks one
 * row as stopped at once, before the reload that the stop effect triggers.
 */
using Fluxor;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Store.WorkflowGridUseCase;
public static class WorkflowGridReducers
{
    [ReducerMethod]
    public static WorkflowGridState ReduceFetchWorkflowsResultAction(WorkflowGridState state, WorkflowGridActions.FetchWorkflowsResult action)
    {
        return new WorkflowGridState(IsLoading: false, Workflows: action.Workflows);
    }

    [ReducerMethod(typeof(WorkflowGridActions.FetchWorkflows))]
    public static WorkflowGridState ReduceFetchWorkflowsAction(WorkflowGridState state)
    {
        return state with { IsLoading = true };
    }

    [ReducerMethod]
    public static WorkflowGridState ReduceStopWorkflowAction(WorkflowGridState state, WorkflowGridActions.StopWorkflowAction action)
    {
        // Find the workflow to stop
        var workflow = state.Workflows.FirstOrDefault(w => w.Id == action.Id);
        // If no row has the action's id, the same state instance is returned unchanged.
        if (workflow != null)
        {
            // Create updated workflow with Stopped status
            var updatedWorkflow = workflow with { Status = WorkflowStatuses.Stopped };
            
            // Replace the workflow in the list
            var updatedWorkflows = state.Workflows
                .Select(w => w.Id == action.Id ? updatedWorkflow : w)
                .ToList();
            
            // Return new state with updated workflows list
            return state with { Workflows = updatedWorkflows };
        }
        
        return state;
    }
}
