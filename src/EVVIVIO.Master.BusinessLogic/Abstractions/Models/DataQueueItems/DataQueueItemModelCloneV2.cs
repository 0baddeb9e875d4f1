using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// An item to clone with the values to change; a null value keeps the original item's value.
/// </summary>
public class DataQueueItemModelCloneV2
{
    public long OriginalDataQueueItemId { get; set; }

    public string? Data { get; set; }

    public QueueItemStatus? Status { get; set; }

    public int? Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public int? SlaTotal { get; set; }
}
