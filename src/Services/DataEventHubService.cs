/*
 * Pushes change notifications from the server to clients over the DataEventHub SignalR hub. Every
 * method broadcasts one event to one named group, and only connections in that group receive it.
 * The groups are AgentStatusObservers, HostStatusObservers, ExecutingBlockObservers,
 * DataQueuesObservers, WorkItemObservers, WorkQueuesObservers and SchedulersObservers. The methods
 * share no state and need no call order. Each task completes once SignalR has sent the message,
 * without waiting for any client to handle it.
 */
using System;
using System.Threading.Tasks;
using Master.Hubs;
using Microsoft.AspNetCore.SignalR;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Services;

public class DataEventHubService : IDataEventHubService
{
    private readonly IHubContext<DataEventHub> _hubContext;

    public DataEventHubService(IHubContext<DataEventHub> hubContext)
    {
        _hubContext = hubContext;
    }

    public async Task AgentStatusUpdateAsync(long agentId, string agentName, bool agentIsConnected, string clientVersion)
    {
        // After the agent's own fields, appends the string form of VersionRequirements.Diagnostic
        // as a fifth argument.
        await _hubContext.Clients.Group("AgentStatusObservers")
            .SendAsync("AgentStatusUpdate", agentId, agentName, agentIsConnected, clientVersion, VersionRequirements.Diagnostic.ToString());
    }

    public async Task AgentActionUpdateAsync(long agentId, string agentAction)
    {
        await _hubContext.Clients.Group("AgentStatusObservers")
            .SendAsync("AgentActionUpdate", agentId, agentAction);
    }

    /// <summary>
    /// A null agentsLimit is sent as null rather than as a number.
    /// </summary>
    public async Task UpdateHostAgentTitle(long agentId, string hostName, int connectedAgentsCount, int? agentsLimit)
    {
        await _hubContext.Clients.Group("AgentStatusObservers")
            .SendAsync("UpdateHostAgentTitle", agentId, hostName, connectedAgentsCount, agentsLimit);
    }

    public async Task HostStatusUpdateAsync(string hostName, long hostId, bool hostIsConnected, string hostVersion)
    {
        // On the wire hostId comes before hostName, the reverse of this method's parameter order.
        await _hubContext.Clients.Group("HostStatusObservers")
            .SendAsync("HostStatusUpdate", hostId, hostName, hostIsConnected, hostVersion);
    }

    public async Task HighlightExecutingBlockAsync(long processId, string blockId)
    {
        await _hubContext.Clients.Group("ExecutingBlockObservers")
            .SendAsync("HighlightExecutingBlock", processId, blockId);
    }

    /// <summary>
    /// Clients receive the event FinishProcessExecuting with four arguments: the schema id, a
    /// constant 0, the status and the end time.
    /// </summary>
    public async Task FinishWorkflowExecutingAsync(long workflowSchemaId, string status, DateTime? endTime)
    {
        await _hubContext.Clients.Group("ExecutingBlockObservers")
            .SendAsync("FinishProcessExecuting", workflowSchemaId, 0, status, endTime);
    }

    public async Task ProcessHistoryUpdateAsync(long processId)
    {
        await _hubContext.Clients.Group("ExecutingBlockObservers")
            .SendAsync("ProcessHistoryUpdate", processId);
    }

    public async Task DataQueuesUpdateAsync(long queueItemId)
    {
        await _hubContext.Clients.Group("DataQueuesObservers")
            .SendAsync("DataQueuesUpdate", queueItemId);
    }

    /// <summary>
    /// The value sent is a work definition id, although the event is named WorkItemUpdate.
    /// </summary>
    public async Task WorkItemUpdateAsync(long workDefinitionId)
    {
        await _hubContext.Clients.Group("WorkItemObservers")
            .SendAsync("WorkItemUpdate", workDefinitionId);
    }

    public async Task WorkDefinitionStatusUpdateAsync(long workItemId, long workDefinitionId, WorkStatus workStatus, DateTime statusTime)
    {
        // ToUniversalTime converts a Local or Unspecified statusTime from local time and leaves a
        // Utc value unchanged, so clients always get UTC.
        await _hubContext.Clients.Group("WorkItemObservers")
            .SendAsync("WorkDefinitionStatusUpdate", workItemId, workDefinitionId, workStatus, statusTime.ToUniversalTime());
    }

    public async Task WorkQueuesUpdateAsync()
    {
        await _hubContext.Clients.Group("WorkQueuesObservers")
            .SendAsync("WorkQueuesUpdate");
    }

    public async Task WorkQueuesStatusUpdateAsync(long workDefinitionId, int newCount, int processingCount)
    {
        await _hubContext.Clients.Group("WorkQueuesObservers")
            .SendAsync("WorkQueuesStatusUpdate", workDefinitionId, newCount, processingCount);
    }

    public async Task SchedulerUpdateAsync(long schedulerId)
    {
        await _hubContext.Clients.Group("SchedulersObservers")
            .SendAsync("SchedulerUpdate", schedulerId);
    }

    public async Task AgentWaitingReconnectionAsync(long agentId)
    {
        await _hubContext.Clients.Group("AgentStatusObservers")
            .SendAsync("AgentWaitingReconnection", agentId);
    }
}
