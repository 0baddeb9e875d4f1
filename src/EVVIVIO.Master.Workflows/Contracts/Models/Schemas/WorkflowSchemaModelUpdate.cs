namespace EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

/// <summary>
/// The changes to a stored workflow schema, its activity sequence included.
/// </summary>
public class WorkflowSchemaModelUpdate
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public ActivitySequenceModel ActivitySequence { get; set; } = new();
}
