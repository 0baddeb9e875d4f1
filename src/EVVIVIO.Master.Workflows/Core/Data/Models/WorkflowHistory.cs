using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Core.Data.Models;

/// <summary>
/// One run (instance) of a workflow schema.
/// </summary>
public class WorkflowHistory
{
    public Guid Id { get; set; }
    public long WorkflowSchemaId { get; set; }
    public WorkflowSchema WorkflowSchema { get; set; } = null!;
    public WorkflowStartTypes StartType { get; set; }
    public WorkflowStatuses Status { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string? Comment { get; set; }
    public string? UserId { get; set; }
    public string? UserName { get; set; }
    public ICollection<WorkflowLog> Logs { get; set; } = new List<WorkflowLog>();
}
