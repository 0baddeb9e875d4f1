namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// What an event subscription does when its event fires.
/// </summary>
public enum EventHandlerActionTypes
{
    None,
    Unknown,
    StartWorkItem,
    StartWorkflow,
    WorkDefinition,
    Http,
    Procedure,
}
