namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

/// <summary>
/// Points at one named result of an activity.
/// </summary>
public record ActivityResultParameter
{
    public Guid ActivityId { get; init; }
    public string ResultName { get; init; }
}
