/*
 * Contract with one asynchronous notification per kind of change: agent and host status, agent
 * actions, host agent counts, executing workflow blocks and finished workflows, process history,
 * data queue items, work items and their statuses, work queues and schedulers. Each call passes
 * only ids and the few values that go with that change.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Pushes data changes to the browsers connected to the data event hub.
/// </summary>
public interface IDataEventHubService
{
    Task AgentStatusUpdateAsync(long agentId, string agentName, bool agentIsConnected, string clientVersion);

    Task AgentActionUpdateAsync(long agentId, string agentAction);

    /// <summary>
    /// Lacks the Async suffix of the other methods but still returns a Task to await; agentsLimit
    /// is nullable, so no limit can be passed.
    /// </summary>
    Task UpdateHostAgentTitle(long agentId, string hostName, int connectedAgentsCount, int? agentsLimit);

    Task HostStatusUpdateAsync(string hostName, long hostId, bool hostIsConnected, string hostVersion);

    Task HighlightExecutingBlockAsync(long processId, string blockId);

    Task FinishWorkflowExecutingAsync(long workflowSchemaId, string status, DateTime? endTime);

    Task ProcessHistoryUpdateAsync(long processId);

    Task DataQueuesUpdateAsync(long queueItemId);

    Task WorkItemUpdateAsync(long workDefinitionId);

    /// <summary>
    /// Takes both the work item id and its work definition id, along with the new status and the
    /// time it took effect.
    /// </summary>
    Task WorkDefinitionStatusUpdateAsync(long workItemId, long workDefinitionId, WorkStatus workStatus, DateTime statusTime);

    Task WorkQueuesUpdateAsync();

    Task WorkQueuesStatusUpdateAsync(long workDefinitionId, int newCount, int processingCount);

    Task SchedulerUpdateAsync(long schedulerId);

    Task AgentWaitingReconnectionAsync(long agentId);
}
