namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// What an event subscription does when its event fires. Unknown and WorkDefinition are other
/// spellings of None and StartWorkItem (each kind has one value and one name in lists).
/// </summary>
public enum EventHandlerActionTypes
{
    None,
    StartWorkItem,
    StartWorkflow,
    Http,
    Procedure,
    Unknown = None,
    WorkDefinition = StartWorkItem,
}
