namespace EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

/// <summary>
/// Name and description of a workflow created from the list screen.
/// </summary>
public class WorkflowSchemaCreateModel
{
    public string Name { get; set; } = null!;

    public string? Description { get; set; }
}
