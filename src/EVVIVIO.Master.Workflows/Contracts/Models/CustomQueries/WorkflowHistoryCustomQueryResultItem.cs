namespace EVVIVIO.Master.Workflows.Contracts.Models.CustomQueries;

/// <summary>
/// A workflow run as the history query reads it, with its schema's name and deleted flag.
/// </summary>
public class WorkflowHistoryCustomQueryResultItem
{
    public string WorkflowSchemaName { get; set; } = null!;

    public bool IsWorkflowSchemaDeleted { get; set; }

    public WorkflowStartTypes StartType { get; set; }

    public WorkflowStatuses? Status { get; set; }
}
