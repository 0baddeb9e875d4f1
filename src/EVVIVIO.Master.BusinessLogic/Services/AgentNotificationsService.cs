/*
 * Pushes agent connection changes to the data event hub. A status change always sends the agent's
 * state. Only for an agent of a known host does it also send that host's connected-agent count,
 * read from the database at the time of the call. A reconnect sends two events, the waiting event
 * first and then the action update.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class AgentNotificationsService : IAgentNotificationsService
{
    private readonly IDataEventHubService _dataEventHubService;
    private readonly IMasterDatabaseFactory _database;

    public AgentNotificationsService(IDataEventHubService dataEventHubService, IMasterDatabaseFactory database)
    {
        _dataEventHubService = dataEventHubService;
        _database = database;
    }

    /// <summary>
    /// Tells the agent's state and, for an agent of a host, the host's count of connected agents.
    /// </summary>
    public async Task NotifyAgentsStatusChangedAsync(ConnectionState connectionState)
    {
        // A state without an agent id sends nothing at all.
        if (connectionState.AgentId is not { } agentId)
        {
            return;
        }

        // A null name or client version is sent as an empty string.
        await _dataEventHubService.AgentStatusUpdateAsync(agentId, connectionState.AgentName ?? string.Empty,
            connectionState.IsConnected, connectionState.ClientVersion ?? string.Empty);
        if (connectionState.HostId is not { } hostId)
        {
            return;
        }

        var host = await _database.GetByIdAsync<Host>(hostId);
        if (host != null)
        {
            // Only agents that are not deleted and are marked Connected count. For example, 3
            // connected on a host allowing 5 sends 3 and 5.
            var connected = await _database.CountAsync<Agent>(a => a.HostId == hostId && !a.IsDeleted && a.State == AgentState.Connected);
            await _dataEventHubService.UpdateHostAgentTitle(agentId, host.Name, connected, host.MaxAgentsCount);
        }
    }

    public async Task NotifyAgentWaitReconnectingAsync(Agent agent)
    {
        await _dataEventHubService.AgentWaitingReconnectionAsync(agent.Id);
        await _dataEventHubService.AgentActionUpdateAsync(agent.Id, AgentAction.Reconnecting.ToString());
    }
}
