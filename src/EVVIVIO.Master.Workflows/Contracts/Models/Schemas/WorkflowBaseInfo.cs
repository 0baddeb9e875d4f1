namespace EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

/// <summary>
/// A workflow schema's id, name and description.
/// </summary>
public class WorkflowBaseInfo
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }
}
