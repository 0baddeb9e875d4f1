namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// State of a raised event.
/// </summary>
public enum EventStatus
{
    Pending,
    Processing,
    Completed,
    Failed,
}
