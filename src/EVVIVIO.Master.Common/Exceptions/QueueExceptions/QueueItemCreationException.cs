namespace EVVIVIO.Master.Common.Exceptions.QueueExceptions;

/// <summary>
/// A data queue item could not be created from the given data.
/// </summary>
public class QueueItemCreationException : Exception
{
    public QueueItemCreationException()
    {
    }

    public QueueItemCreationException(string message) : base(message)
    {
    }
}
