namespace EVVIVIO.Master.Workflows.Contracts.Models.Schemas;

/// <summary>
/// A stored workflow schema's diagram.
/// </summary>
public class WorkflowDetails
{
    public ActivitySequenceModel ActivitySequence { get; set; } = new();
}
