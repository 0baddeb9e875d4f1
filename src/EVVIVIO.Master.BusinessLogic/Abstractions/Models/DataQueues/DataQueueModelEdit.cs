namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;

/// <summary>
/// A stored data queue with its edited values; Id names the queue.
/// </summary>
public class DataQueueModelEdit : DataQueueModelCreate
{
}
