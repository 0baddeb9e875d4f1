using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Common;
using Master.Hubs;
using Master.Models.AgentHubModels;
using Quartz;

namespace Master.QuartzJobs.AgentJobs;

/// <summary>
/// Runs a while after a busy agent lost its hub connection: if the agent has not connected again,
/// it is disconnected for good (its work item finished, the agent reset, browsers told).
/// </summary>
public class CheckAgentReconnectionJob : MasterJob<CheckAgentReconnectionJob>
{
    public static readonly JobKey Key = new("CheckAgentReconnectionJob", "masterServices");

    private readonly IAgentsService _agentsService;
    private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
    private readonly IServiceProvider _serviceProvider;

    public CheckAgentReconnectionJob(IDateTimeProvider dateTimeProvider,
        ILogger<CheckAgentReconnectionJob> logger,
        IAgentsService agentsService,
        IAgentHubConnectionService<long> agentHubConnectionService,
        IServiceProvider serviceProvider) : base(Key, logger, dateTimeProvider)
    {
        _agentsService = agentsService;
        _agentHubConnectionService = agentHubConnectionService;
        _serviceProvider = serviceProvider;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        if (context.MergedJobDataMap.Get("model") is not AgentHubConnectionCheckModel model
            || !string.IsNullOrEmpty(_agentHubConnectionService.GetConnection(model.AgentId)))
        {
            return;
        }

        var agent = await _agentsService.GetAgentByIdAsync(model.AgentId);
        if (agent is null)
        {
            return;
        }

        using var hub = ActivatorUtilities.CreateInstance<AgentHub>(_serviceProvider);
        await hub.ProcessAgentDisconnect(agent, model.Exception);
    }
}
