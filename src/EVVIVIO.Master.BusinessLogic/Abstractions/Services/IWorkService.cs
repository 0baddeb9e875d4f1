using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Work as the system runs it (schedulers, agents, maintenance).
/// </summary>
public interface IWorkService
{
    Task HandleWorkStartAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken);

    /// <summary>
    /// Queues a work item of the work definition for dispatch, unless a check refuses the start.
    /// </summary>
    Task<WorkStartResult> StartAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken = default);

    Task<List<long>> GetAllExecutingWorkDefinitionIds();

    Task SoftStopWorkAsync(long workDefinitionId);

    Task WriteRobotFinishedAsync(WorkItemFinishModel model);

    Task SetClientVersionAsync(long workItemId, string agentVersion);
}
