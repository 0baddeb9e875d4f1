/*
 * Decides whether a host can take another agent, and passes start and stop requests for an agent
 * to the host hub. The agent is read first and must be neither deleted nor without a host. The
 * host id, written as an invariant-culture string, addresses the host in the hub together with the
 * agent's key.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Starts and stops agent sessions through the host service of the agent's host (addressed in the
/// host hub by the host id).
/// </summary>
public class ExecutingHostsService : IExecutingHostsService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IHostHubService _hostHubService;

    public ExecutingHostsService(IMasterDatabaseFactory database, IHostHubService hostHubService)
    {
        _database = database;
        _hostHubService = hostHubService;
    }

    /// <summary>
    /// False for an unknown host or one with no hub connection. Otherwise true while the number of
    /// its undeleted, connected agents is below MaxAgentsCount, so a limit of 3 with 3 connected
    /// agents gives false.
    /// </summary>
    public async Task<bool> CanStartAgentByHostBool(long hostId)
    {
        var host = await _database.GetByIdAsync<Host>(hostId);
        if (host?.ConnectionId == null)
        {
            return false;
        }

        var connected = await _database.CountAsync<Agent>(a => a.HostId == hostId && !a.IsDeleted && a.State == AgentState.Connected);
        return connected < host.MaxAgentsCount;
    }

    public async Task StartAgentSessionAsync(long agentId)
    {
        var agent = await GetAgentWithHostAsync(agentId);
        await _hostHubService.StartAgentAsync(agent.HostId!.Value.ToString(CultureInfo.InvariantCulture), agent.Key);
    }

    public async Task StopAgentSessionAsync(long agentId)
    {
        var agent = await GetAgentWithHostAsync(agentId);
        await _hostHubService.StopAgentAsync(agent.HostId!.Value.ToString(CultureInfo.InvariantCulture), agent.Key);
    }

    private async Task<Agent> GetAgentWithHostAsync(long agentId)
    {
        var agent = await _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Id == agentId && !a.IsDeleted))
                    ?? throw new ItemNotFoundException($"Agent {agentId} not found");
        // A deleted or unknown agent raises ItemNotFoundException and an agent without a host
        // raises BusinessLogicException, which is what makes the HostId! dereference in the
        // callers hold.
        return agent.HostId.HasValue ? agent : throw new BusinessLogicException($"Agent {agent.Name} has no host");
    }
}
