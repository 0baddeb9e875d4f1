/*
 * Entity for a data queue: processing and execution time limits, retry settings, an optional SLA,
 * a uniqueness rule for item references, an error type for failed items, an optional access group,
 * and its items.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DataQueue : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public int MaxProcessingTime { get; set; }
    public int MaxExecutionTime { get; set; }
    public bool UseRetries { get; set; }
    public int MaxRetries { get; set; }
    public int RetryDelay { get; set; }
    /// <summary>
    /// Nullable, so a queue may have no SLA; each item also has a SlaTotal field of its own.
    /// </summary>
    public int? SlaTotal { get; set; }
    public bool PutRetriedElementsAtTheEnd { get; set; }
    public bool UseUniqueStrategy { get; set; }

    /// <summary>
    /// The item status numbers, comma separated, among which a reference must be unique.
    /// </summary>
    public string? UniqueStatuses { get; set; }
    public QueueItemErrorType? FailedQueueItemErrorType { get; set; }
    /// <summary>
    /// AccessGroupId and AccessGroup are both nullable, so a queue need not belong to any access
    /// group.
    /// </summary>
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public ICollection<DataQueueItem> Items { get; set; } = new List<DataQueueItem>();
}
