using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DataQueue : IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public int MaxProcessingTime { get; set; }
    public int MaxExecutionTime { get; set; }
    public bool UseRetries { get; set; }
    public int MaxRetries { get; set; }
    public int RetryDelay { get; set; }
    public int? SlaTotal { get; set; }
    /// <summary>
    /// Whether an item's reference must be unique among the items in <see cref="UniqueStatuses"/>.
    /// </summary>
    public bool UseUniqueStrategy { get; set; }
    /// <summary>
    /// The numeric values of the statuses joined by commas, for example "0,1".
    /// </summary>
    public string? UniqueStatuses { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public ICollection<DataQueueItem> Items { get; set; } = new List<DataQueueItem>();
}
