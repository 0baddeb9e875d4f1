namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// The data queue item is not in a status that allows the operation.
/// </summary>
public class QueueItemStatusException : Exception
{
    public QueueItemStatusException()
    {
    }

    public QueueItemStatusException(string message) : base(message)
    {
    }
}
