namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of work queues.
/// </summary>
public class WorkQueueListFilter : ListFilterBase
{
    /// <summary>
    /// Only this work queue.
    /// </summary>
    public long? WorkQueueId { get; set; }
}
