namespace EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

/// <summary>
/// A new workflow schema with its activity sequence.
/// </summary>
public class WorkflowSchemaModelCreate
{
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public ActivitySequenceModel ActivitySequence { get; set; } = new();
}
