namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of items of one data queue.
/// </summary>
public class DataQueueDetailsListFilter : ListFilterBase
{
    /// <summary>
    /// The queue whose items are listed.
    /// </summary>
    public long DataQueueId { get; set; }
}
