namespace EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;

/// <summary>
/// A data queue item cannot be cloned in its current status.
/// </summary>
public class DataQueueItemStatusIsNotCloneableException : Exception
{
    public DataQueueItemStatusIsNotCloneableException()
    {
    }

    public DataQueueItemStatusIsNotCloneableException(string message) : base(message)
    {
    }
}
