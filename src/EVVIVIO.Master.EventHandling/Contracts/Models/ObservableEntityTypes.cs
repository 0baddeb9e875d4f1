namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// Kinds of entities an event subscription observes.
/// </summary>
public enum ObservableEntityTypes
{
    Undefined,
    Workflow,
    WorkDefinition,
    DataQueue,
    DataQueueWork,
    DataQueueItem,
    TransactionItem,
}
