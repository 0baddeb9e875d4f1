namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// Work item TaskQueueItemId was not found.
/// </summary>
public class TaskQueueItemNotFoundException : Exception
{
    public TaskQueueItemNotFoundException(long taskQueueItemId)
        : base($"Work item {taskQueueItemId} was not found.")
    {
        TaskQueueItemId = taskQueueItemId;
    }

    public long TaskQueueItemId { get; }
}
