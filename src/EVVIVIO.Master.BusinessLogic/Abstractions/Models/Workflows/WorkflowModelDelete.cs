namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;

/// <summary>
/// A workflow offered for deletion: its id, name and description.
/// </summary>
public record WorkflowModelDelete
{
    public long Id { get; init; }

    public string Name { get; init; } = null!;

    public string? Description { get; init; }
}
