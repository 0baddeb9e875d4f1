namespace EVVIVIO.Master.Common.Exceptions.QueueExceptions;

/// <summary>
/// The caller may not add items to the data queue.
/// </summary>
public class QueueItemCreationAccessException : Exception
{
    public QueueItemCreationAccessException()
    {
    }

    public QueueItemCreationAccessException(string message) : base(message)
    {
    }
}
