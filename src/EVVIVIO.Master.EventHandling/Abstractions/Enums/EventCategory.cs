namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// Category of an event type.
/// </summary>
public enum EventCategory
{
    External,
}
