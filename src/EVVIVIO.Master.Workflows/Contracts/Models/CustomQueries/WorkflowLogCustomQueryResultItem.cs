namespace EVVIVIO.Master.Workflows.Contracts.Models.CustomQueries;

/// <summary>
/// A workflow log entry as the log query reads it, with its schema's name and the starting user.
/// </summary>
public class WorkflowLogCustomQueryResultItem
{
    public string WorkflowSchemaName { get; set; } = null!;

    public string? UserName { get; set; }

    public WorkflowStartTypes StartType { get; set; }
}
