namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// Outcome of a handler as counted in event lists.
/// </summary>
public enum EventHandlerStatuses
{
    Success,
    Failed,
}
