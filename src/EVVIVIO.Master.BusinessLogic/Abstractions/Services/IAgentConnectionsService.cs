using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The connection state of agents to the agent hub.
/// </summary>
public interface IAgentConnectionsService
{
    /// <summary>
    /// Registers the connection of the hub client and tells whether it is a reconnection.
    /// </summary>
    Task<ConnectionState> ConnectAsync(HubClientIdentifier hubClientIdentifier);

    Task ResetAgentAsync(Agent agent, bool isFailed = false);

    Task SetAgentActionAsync(Agent agent, AgentAction action);

    Task SetClientVersionAsync(Agent agent, string clientVersion);

    Task SetClientInfoAsync(Agent agent, string clientInfo);

    Task DisconnectAgent(Agent agent);

    Task DisconnectAllAgentsAsync();

    Task<List<Agent>> GetConnectedAgentsAsync();
}
