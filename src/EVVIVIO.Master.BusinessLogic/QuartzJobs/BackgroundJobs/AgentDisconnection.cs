using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// What the agent hub does when an agent's connection ends, for the jobs that find an agent gone:
/// its work item is finished, the agent reset and the browsers told it is offline.
/// </summary>
public class AgentDisconnection(IWorkService workService, IAgentConnectionsService agentConnectionsService,
    IAgentNotificationsService agentNotificationsService)
{
    public const string Reason = "Agent is disconnected";

    public async Task ProcessAsync(Agent agent, bool isFailed = false)
    {
        if (agent.CurrentWorkItemId is { } workItemId)
        {
            await workService.WriteRobotFinishedAsync(new WorkItemFinishModel(workItemId, WorkStatus.InDeploy, null, Reason));
        }

        await agentConnectionsService.ResetAgentAsync(agent, isFailed);
        await agentNotificationsService.NotifyAgentsStatusChangedAsync(new ConnectionState
        {
            AgentId = agent.Id,
            AgentName = agent.Name,
            HostId = agent.HostId,
            ClientVersion = string.Empty,
            IsConnected = false
        });
    }
}
