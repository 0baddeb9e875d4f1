namespace EVVIVIO.Master.EventHandling.Contracts.Models;

/// <summary>
/// Kinds of entities an event subscription observes. The work of a work definition, the runs of a
/// workflow and the items of a data queue each have one value; DataQueueWork and TransactionItem
/// (work) and DataQueueItem (data queue) are other spellings of it.
/// </summary>
public enum ObservableEntityTypes
{
    Undefined,
    Workflow,
    WorkDefinition,
    DataQueue,
    DataQueueWork = WorkDefinition,
    DataQueueItem = DataQueue,
    TransactionItem = WorkDefinition,
}
