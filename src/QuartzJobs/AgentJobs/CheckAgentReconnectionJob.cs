/*
 * Decides what happens to an agent once its time to reconnect has run out. It reads the agent
 * named in the job's model and hands it to the shared AgentDisconnection handling only when three
 * things hold: the agent still exists, it is still marked Reconnecting, and the agent hub has no
 * connection for it. If any check fails, the run ends quietly. The base Execute always runs first.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Models.AgentHubModels;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Master.QuartzJobs.AgentJobs;

/// <summary>
/// Runs once the grace period after a busy agent's unexpected disconnect is over: an agent that did
/// not come back is handled as disconnected, so its work item ends; one that came back keeps it.
/// </summary>
public class CheckAgentReconnectionJob : MasterJob<CheckAgentReconnectionJob>
{
    public static readonly JobKey Key = new(nameof(CheckAgentReconnectionJob), FireForgetGroup);

    private readonly IMasterDatabaseFactory _database;
    private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
    private readonly AgentDisconnection _disconnection;

    public CheckAgentReconnectionJob(IMasterDatabaseFactory database, IAgentHubConnectionService<long> agentHubConnectionService,
        AgentDisconnection disconnection, ILogger<CheckAgentReconnectionJob> logger, Common.IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
        _agentHubConnectionService = agentHubConnectionService;
        _disconnection = disconnection;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // A trigger that carries no model makes the job do nothing.
        var model = context.GetModel<AgentHubConnectionCheckModel>();
        if (model == null)
        {
            return;
        }

        var agent = await _database.GetByIdAsync<Agent>(model.AgentId, cancellationToken: context.CancellationToken);
        // The agent is left alone in three cases: it was deleted (null), its action moved away
        // from Reconnecting because another path already settled it, or the hub holds a connection
        // id for it, meaning it came back.
        if (agent == null || agent.Action != AgentAction.Reconnecting
            || !string.IsNullOrEmpty(_agentHubConnectionService.GetConnection(agent.Id)))
        {
            return;
        }

        // The exception carried in the model is logged together with the warning.
        _logger.LogWarning(model.Exception, "Agent {AgentName} did not reconnect in time", agent.Name);
        await _disconnection.ProcessAsync(agent);
    }
}
