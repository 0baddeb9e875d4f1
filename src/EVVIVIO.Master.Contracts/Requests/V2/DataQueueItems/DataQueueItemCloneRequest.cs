using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Contracts.Requests.V2.DataQueueItems;

/// <summary>
/// Values of the new item when a data queue item is cloned; a null value keeps the original item's value.
/// </summary>
public class DataQueueItemCloneRequest
{
    public string? Data { get; set; }

    public QueueItemStatus? Status { get; set; }

    public QueueItemPriority? Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public int? SlaTotal { get; set; }
}
