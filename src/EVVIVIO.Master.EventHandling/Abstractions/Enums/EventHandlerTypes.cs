namespace EVVIVIO.Master.EventHandling.Abstractions.Enums;

/// <summary>
/// Kinds of event handlers.
/// </summary>
public enum EventHandlerTypes
{
    Workflow,
    Http,
    Procedure,

    /// <summary>
    /// Starts a work item of a work definition.
    /// </summary>
    WorkItem,
}
