using EVVIVIO.Master.Workflows.Core.Data.Models;

namespace EVVIVIO.Master.Workflows.Core.Workflows;

/// <summary>
/// The activities of running workflows that wait for something from outside.
/// </summary>
public interface IWorkflowAwaitingStateService
{
    /// <summary>
    /// The states that activities of the given type hold now.
    /// </summary>
    Task<List<WorkflowAwaitingState>> ListCurrentAwaitingStatesAsync(string activityTypeFullName);

    Task AddAsync(WorkflowAwaitingState state);

    /// <summary>
    /// Removes the state of the activity in the run.
    /// </summary>
    Task RemoveAsync(Guid workflowInstanceId, Guid activityId);
}
