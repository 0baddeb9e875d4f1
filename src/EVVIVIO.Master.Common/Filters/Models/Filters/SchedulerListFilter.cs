namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of schedulers.
/// </summary>
public class SchedulerListFilter : ListFilterBase
{
    /// <summary>
    /// The access group whose schedulers are listed.
    /// </summary>
    public long? AccessGroup { get; set; }
}
