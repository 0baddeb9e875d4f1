using EVVIVIO.Master.BusinessLogic.Abstractions.Models.HostAgents;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The agents of a host as the host service asks for them.
/// </summary>
public interface IHostAgentsService
{
    /// <summary>
    /// The host's agents that are not connected, with what the host needs to start them.
    /// </summary>
    Task<IEnumerable<AgentInfoModel>> GetDisconnectedAgentsInfoAsync(long hostId);
}
