/*
 * Scans the database for agents that look alive but have no agent hub connection, and passes each
 * one to AgentDisconnection. It selects agents that are not deleted, have no pending action, and
 * are either Connected or still hold a work item. DisallowConcurrentExecution keeps two runs from
 * processing the same agents at the same time.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Master.QuartzJobs.AgentJobs;

/// <summary>
/// Finds agents that the database holds connected, or still running a work item, while the agent
/// hub has no connection of theirs, and handles them as disconnected. Agents waiting for their
/// reconnection are left to <see cref="CheckAgentReconnectionJob"/>.
/// </summary>
[DisallowConcurrentExecution]
public class CheckConnectedAgentsJob : MasterJob<CheckConnectedAgentsJob>
{
    public static readonly JobKey Key = new(nameof(CheckConnectedAgentsJob), Group);

    private readonly IMasterDatabaseFactory _database;
    private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
    private readonly AgentDisconnection _disconnection;

    public CheckConnectedAgentsJob(IMasterDatabaseFactory database, IAgentHubConnectionService<long> agentHubConnectionService,
        AgentDisconnection disconnection, ILogger<CheckConnectedAgentsJob> logger, Common.IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
        _agentHubConnectionService = agentHubConnectionService;
        _disconnection = disconnection;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // Action == null leaves out every agent with a pending action, such as Reconnecting. The
        // whole list is loaded before the loop, so changes made by ProcessAsync do not affect
        // which agents are visited.
        var agents = await _database.QueryAsync<Agent>(q => q
            .Where(a => !a.IsDeleted && a.Action == null && (a.State == AgentState.Connected || a.CurrentWorkItemId != null))
            .ToListAsync(context.CancellationToken), cancellationToken: context.CancellationToken);
        foreach (var agent in agents)
        {
            // Only an agent that is both Connected and has a hub connection is skipped. For
            // example, an agent that is not Connected but still holds work item 17 fails the first
            // test, so it is handled as disconnected even if the hub has a connection for it.
            if (agent.State == AgentState.Connected && !string.IsNullOrEmpty(_agentHubConnectionService.GetConnection(agent.Id)))
            {
                continue;
            }

            _logger.LogWarning("Agent {AgentName} has no agent hub connection and is handled as disconnected", agent.Name);
            await _disconnection.ProcessAsync(agent);
        }
    }
}
