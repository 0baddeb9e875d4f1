namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// Kinds of event handlers.
/// </summary>
public enum EventHandlerTypes
{
    Workflow,
    Http,
    Procedure,
}
