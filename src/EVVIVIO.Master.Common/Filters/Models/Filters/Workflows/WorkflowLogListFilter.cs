namespace EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

/// <summary>
/// Filter set of the list of workflow log.
/// </summary>
public class WorkflowLogListFilter : ListFilterBase
{
    /// <summary>
    /// Only the log of this workflow run.
    /// </summary>
    public Guid? WorkflowInstanceId { get; set; }
}
