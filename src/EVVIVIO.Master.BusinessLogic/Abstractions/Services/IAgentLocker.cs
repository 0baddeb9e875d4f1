using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Locks that keep an agent to one work item at a time.
/// </summary>
public interface IAgentLocker
{
    /// <summary>
    /// Ids of the agents currently locked.
    /// </summary>
    IReadOnlyCollection<long> GetStatus();

    /// <summary>
    /// Locks the agent for a work item; false when it is locked already.
    /// </summary>
    bool TryLock(Agent agent);

    /// <summary>
    /// Releases the agent's lock; false when it held none.
    /// </summary>
    bool ManualRelease(Agent agent);
}
