using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Core.Data.Models;

/// <summary>
/// One activity execution of a workflow run.
/// </summary>
public class WorkflowLog
{
    public long Id { get; set; }
    public Guid WorkflowInstanceId { get; set; }
    public WorkflowHistory WorkflowInstance { get; set; } = null!;
    public Guid ActivityId { get; set; }
    public string? ActivityName { get; set; }
    public ActivityStatuses Status { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string? Comment { get; set; }
}
