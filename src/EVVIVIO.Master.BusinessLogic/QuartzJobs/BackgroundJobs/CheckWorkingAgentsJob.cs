/*
 * Polls every agent that the connection service reports as connected, one at a time, for its state
 * through the agent hub. Each agent whose reported life state is offline is logged and handed to
 * the disconnection handling with the failed flag set.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.RPA.Contracts.SignalR.Model;
using Master.Common;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Asks each connected agent for its state; an agent that does not answer is handled as
/// disconnected, so its work item ends and it takes no more work.
/// </summary>
[DisallowConcurrentExecution]
public class CheckWorkingAgentsJob : MasterJob<CheckWorkingAgentsJob>
{
    public static readonly JobKey Key = new(nameof(CheckWorkingAgentsJob), Group);

    private readonly IAgentConnectionsService _agentConnectionsService;
    private readonly IAgentHubService _agentHubService;
    private readonly AgentDisconnection _disconnection;

    public CheckWorkingAgentsJob(IAgentConnectionsService agentConnectionsService, IAgentHubService agentHubService,
        AgentDisconnection disconnection, ILogger<CheckWorkingAgentsJob> logger, IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _agentConnectionsService = agentConnectionsService;
        _agentHubService = agentHubService;
        _disconnection = disconnection;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        foreach (var agent in await _agentConnectionsService.GetConnectedAgentsAsync())
        {
            // The agents are asked in sequence, so one slow answer delays the checks of all agents
            // after it.
            var state = await _agentHubService.GetStateAsync(agent.Id);
            if (state.State == LifeState.Offline)
            {
                _logger.LogWarning("Agent {AgentName} did not answer its state and is handled as disconnected", agent.Name);
                await _disconnection.ProcessAsync(agent, isFailed: true);
            }
        }
    }
}
