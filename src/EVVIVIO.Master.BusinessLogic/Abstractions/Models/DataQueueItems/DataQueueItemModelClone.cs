using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// An item to clone with the values edited on the clone screen; Id is the item cloned.
/// </summary>
public class DataQueueItemModelClone
{
    public long Id { get; set; }

    public long DataQueueId { get; set; }

    public string? Data { get; set; }

    public QueueItemStatus Status { get; set; }

    public int Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public int? SlaTotal { get; set; }
}
