using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkItemsService
{
    /// <summary>
    /// The work item the agent is running, if any.
    /// </summary>
    Task<WorkItem?> GetExecutingItemByAgentAsync(long agentId);
}
