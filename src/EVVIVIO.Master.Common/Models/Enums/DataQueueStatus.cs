namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// The states of a data queue's items that an event subscription to a data queue can watch (the
/// values of QueueItemStatus).
/// </summary>
public enum DataQueueStatus
{
    New,
    Ready,
    Draft,
    Postponed,
    Processing,
    Processed,
    Failed,
    Canceled,
    TimedOut,
    Retried,
}
