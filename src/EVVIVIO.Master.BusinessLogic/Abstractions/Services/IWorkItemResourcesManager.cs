using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Licences and agents locked for running work items.
/// </summary>
public interface IWorkItemResourcesManager
{
    /// <summary>
    /// Releases the licence and the agent locked for the work item.
    /// </summary>
    Task ReleaseAsync(WorkItem workItem);

    /// <summary>
    /// The robot licence locked for the agent, if any; the robot asks for it when it starts, so the
    /// agent's deployed work item is set in work.
    /// </summary>
    Task<RobotLicense?> GetLockedLicenseAsync(Agent agent);
}
