namespace EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;

/// <summary>
/// A data queue item cannot be cloned because its reference must stay unique in the queue.
/// </summary>
public class DataQueueItemReferenceIsNotUniqueException : Exception
{
    public DataQueueItemReferenceIsNotUniqueException()
    {
    }

    public DataQueueItemReferenceIsNotUniqueException(string message) : base(message)
    {
    }
}
