namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of work items.
/// </summary>
public class WorkItemFilter : ListFilterBase
{
    /// <summary>
    /// Only items of this work definition.
    /// </summary>
    public long? WorkDefinitionId { get; set; }

    /// <summary>
    /// Only items of this work queue.
    /// </summary>
    public long? WorkQueueId { get; set; }

    /// <summary>
    /// Only this work item.
    /// </summary>
    public long? WorkItemId { get; set; }
}
