namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a work queue item.
/// </summary>
public enum TaskQueueItemStatus
{
    Pending,
    Processing,
    Succeed,
    Failed,
    Canceled,
}
