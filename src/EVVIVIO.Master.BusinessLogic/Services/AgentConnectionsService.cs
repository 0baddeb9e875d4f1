/*
 * Keeps each agent's connection state (state, pending action, current work item, client version
 * and info) on its database row, changing it through one helper that loads the row and commits
 * inside a transaction. Connecting clears any pending action and reports whether the agent was
 * reconnecting; resetting marks it disconnected or failed and drops its work item. Disconnecting
 * goes through the agent hub service, one connected agent at a time.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The connection state of the agents, kept on the agent rows so that every node sees it; the hub
/// connection ids themselves live in <see cref="IAgentHubConnectionService{T}"/>.
/// </summary>
public class AgentConnectionsService : IAgentConnectionsService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IAgentHubService _agentHubService;

    public AgentConnectionsService(IMasterDatabaseFactory database, IAgentHubService agentHubService)
    {
        _database = database;
        _agentHubService = agentHubService;
    }

    /// <summary>
    /// An agent that comes back while it waits for its reconnection keeps its work item.
    /// </summary>
    public async Task<ConnectionState> ConnectAsync(HubClientIdentifier hubClientIdentifier)
    {
        var state = new ConnectionState();
        // An identifier without an id gets a state with nothing filled in, and no row is touched.
        if (hubClientIdentifier.Id is not { } id)
        {
            return state;
        }

        // If no row has the id, this lambda never runs and the returned state stays as created.
        await UpdateAsync(id, agent =>
        {
            state.AgentId = agent.Id;
            state.AgentName = agent.Name;
            state.HostId = agent.HostId;
            state.ClientVersion = agent.ClientVersion;
            state.IsConnected = true;
            // Must be read before Action is cleared two lines below, or a reconnection could never
            // be seen.
            state.IsReconnection = agent.Action == AgentAction.Reconnecting;
            agent.State = AgentState.Connected;
            agent.Action = null;
        });
        return state;
    }

    public Task ResetAgentAsync(Agent agent, bool isFailed = false) => UpdateAsync(agent.Id, a =>
    {
        a.State = isFailed ? AgentState.Failed : AgentState.Disconnected;
        a.Action = null;
        a.CurrentWorkItemId = null;
    });

    public Task SetAgentActionAsync(Agent agent, AgentAction action) => UpdateAsync(agent.Id, a => a.Action = action);

    public Task SetClientVersionAsync(Agent agent, string clientVersion) => UpdateAsync(agent.Id, a => a.ClientVersion = clientVersion);

    public Task SetClientInfoAsync(Agent agent, string clientInfo) => UpdateAsync(agent.Id, a => a.ClientInfo = clientInfo);

    /// <summary>
    /// Tells the agent to disconnect; the agent hub resets it when its connection ends.
    /// </summary>
    public Task DisconnectAgent(Agent agent) => _agentHubService.DisconnectAsync(agent.ClientId);

    public async Task DisconnectAllAgentsAsync()
    {
        // Agents are disconnected one after another in id order, each awaited before the next.
        foreach (var agent in await GetConnectedAgentsAsync())
        {
            await DisconnectAgent(agent);
        }
    }

    public Task<List<Agent>> GetConnectedAgentsAsync() =>
        _database.QueryAsync<Agent>(q => q.Where(a => !a.IsDeleted && a.State == AgentState.Connected).OrderBy(a => a.Id).ToListAsync());

    /// <summary>
    /// Shared by every setter here: it loads the row by id inside a transaction, applies the change
    /// and commits. An unknown id is skipped silently, with nothing committed.
    /// </summary>
    private Task UpdateAsync(long agentId, Action<Agent> change) => _database.RunInTransactionAsync(async db =>
    {
        var agent = await db.FindAsync<Agent>(a => a.Id == agentId);
        if (agent == null)
        {
            return;
        }

        change(agent);
        await db.CommitAsync();
    });
}
