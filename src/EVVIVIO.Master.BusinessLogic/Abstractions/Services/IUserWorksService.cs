using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Work started and stopped by users, with their permissions checked.
/// </summary>
public interface IUserWorksService
{
    Task<WorkStartResult> StartWorkAsync(WorkLaunchModel launchModel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops the running work items of the work definition.
    /// </summary>
    Task StopAsync(long workDefinitionId);

    /// <summary>
    /// Lets the running work items of the work definition finish and starts no new ones.
    /// </summary>
    Task SoftStopWorkAsync(long workDefinitionId);

    Task StopWorkItemAsync(long workItemId);

    Task SoftStopWorkItemAsync(long workItemId);

    Task CancelWorkItemAsync(long workItemId);
}
