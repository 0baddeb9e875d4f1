namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// A parameter handed to the work an event subscription starts.
/// </summary>
public class EventActionParameterModel
{
    public string Name { get; set; } = string.Empty;

    public string? Type { get; set; }

    public string? ParameterValue { get; set; }

    public string? Description { get; set; }

    public long? RpaParameterId { get; set; }
}
