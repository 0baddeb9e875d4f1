using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;

/// <summary>
/// A data queue to create. Times are in minutes.
/// </summary>
public class DataQueueModelCreate
{
    /// <summary>
    /// 0 for a new queue; the name check leaves out the queue with this id.
    /// </summary>
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int MaxProcessingTime { get; set; }

    public int MaxExecutionTime { get; set; }

    public bool UseRetries { get; set; }

    public int MaxRetries { get; set; }

    public int RetryDelay { get; set; }

    public bool PutRetriedElementsAtTheEnd { get; set; }

    public bool UseUniqueStrategy { get; set; }

    /// <summary>
    /// The numeric item statuses checked for a unique reference, joined by commas ("0,1").
    /// </summary>
    public string? UniqueStatuses { get; set; }

    public QueueItemErrorType? FailedQueueItemErrorType { get; set; }

    public int? SlaTotal { get; set; }

    public long? AccessGroupId { get; set; }
}
