/*
 * Holds one work item as a list row. It shows how the item was started, its WorkStatus and its
 * entry, last start and end times. The launching user, work definition, queue and agent are nested
 * objects. Every property, Id included, has a plain ColumnDefinition.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the work item list.
/// </summary>
public class WorkItemListItem
{
    [ColumnDefinition]
    public long Id { get; set; }

    [ColumnDefinition]
    public StartType StartType { get; set; }

    [ColumnDefinition]
    public WorkStatus WorkStatus { get; set; }

    /// <summary>
    /// EntryTime is not nullable, unlike LastStartTime and ProcessEndTime.
    /// </summary>
    [ColumnDefinition]
    public DateTime EntryTime { get; set; }

    [ColumnDefinition]
    public DateTime? LastStartTime { get; set; }

    [ColumnDefinition]
    public DateTime? ProcessEndTime { get; set; }

    [ColumnDefinition]
    public WorkItemsListUserLaunchItem UserLaunch { get; set; }

    [ColumnDefinition]
    public WorkItemsListWorkDefinitionItem WorkDefinition { get; set; }

    [ColumnDefinition]
    public WorkItemsListQueueItem Queue { get; set; }

    [ColumnDefinition]
    public WorkItemsListAgentItem Agent { get; set; }

    [ColumnDefinition]
    public string AgentVersion { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
