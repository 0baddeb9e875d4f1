/*
 * Describes one work item in API form. Its work definition, queue, agent and launching user are
 * nullable nested objects. Its status comes as a WorkStatusResponse rather than the WorkStatus
 * enum that the list row uses.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// A work item with its work definition, queue, agent and launching user.
/// </summary>
public class WorkItemListResponseItem
{
    public long Id { get; set; }

    public WorkItemsListResponseWorkDefinitionItem? WorkDefinition { get; set; }

    public WorkItemsListResponseQueueItem? Queue { get; set; }

    public WorkItemsListResponseAgentItem? Agent { get; set; }

    public string? AgentVersion { get; set; }

    public WorkStatusResponse WorkStatus { get; set; }

    public StartType StartType { get; set; }

    public WorkItemsListResponseUserLaunchItem? UserLaunch { get; set; }

    public DateTime EntryTime { get; set; }

    public DateTime? LastStartTime { get; set; }

    public DateTime? ProcessEndTime { get; set; }
}
