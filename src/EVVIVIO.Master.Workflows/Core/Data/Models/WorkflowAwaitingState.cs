namespace EVVIVIO.Master.Workflows.Core.Data.Models;

/// <summary>
/// An activity of a running workflow that waits for something from outside (a confirmation
/// answer); Payload holds its parameters as JSON.
/// </summary>
public class WorkflowAwaitingState
{
    public long Id { get; set; }
    public long WorkflowSchemaId { get; set; }
    public Guid WorkflowInstanceId { get; set; }
    public Guid? ActivityId { get; set; }
    public string ActivityTypeFullName { get; set; } = string.Empty;
    public string Payload { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
