using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Responses.V2.Workflows;

/// <summary>
/// A workflow with the status of its last run.
/// </summary>
public class WorkflowDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public WorkflowStatuses? LastStatus { get; set; }
}
