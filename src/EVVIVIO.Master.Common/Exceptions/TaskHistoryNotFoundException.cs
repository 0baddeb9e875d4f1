namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// The run history of work item TaskQueueItemId was not found.
/// </summary>
public class TaskHistoryNotFoundException : Exception
{
    public TaskHistoryNotFoundException(long taskQueueItemId)
        : base($"The run history of work item {taskQueueItemId} was not found.")
    {
        TaskQueueItemId = taskQueueItemId;
    }

    public long TaskQueueItemId { get; }
}
