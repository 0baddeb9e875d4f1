namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a data queue item.
/// </summary>
public enum QueueItemStatus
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
