namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of work item logs.
/// </summary>
public class WorkItemLogListFilter : ListFilterBase
{
    /// <summary>
    /// Only the logs of this work item.
    /// </summary>
    public long? WorkItemId { get; set; }
}
