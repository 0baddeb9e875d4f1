namespace EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

/// <summary>
/// Filter set of the list of workflow run history.
/// </summary>
public class WorkflowHistoryListFilter : ListFilterBase
{
    /// <summary>
    /// Only the runs of this workflow.
    /// </summary>
    public long? WorkflowSchemaId { get; set; }
}
