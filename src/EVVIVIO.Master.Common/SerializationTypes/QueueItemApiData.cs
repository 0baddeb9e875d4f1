/*
 * Carries DataQueueItem's fields flat, without the queue link, UpdateTime or attachments, and adds
 * the queue's retry limit as a plain number since no queue object is included.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// A data queue item as the V1 API and the agent hub return it.
/// </summary>
public class QueueItemApiData
{
    public long Id { get; set; }

    public QueueItemStatus Status { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime? ProcessStartTime { get; set; }

    public DateTime? ProcessEndTime { get; set; }

    public string? Data { get; set; }

    public int Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public QueueItemErrorType? ErrorType { get; set; }

    public string? ErrorComment { get; set; }

    public string? ErrorDetails { get; set; }

    /// <summary>
    /// Nullable, unlike MaxQueueRetries, which is always present and reads 0 when never set.
    /// </summary>
    public int? CurrentRetryNumber { get; set; }

    public DateTime? LastRetryTime { get; set; }

    public string? InputData { get; set; }

    public string? OutputData { get; set; }

    public string? Table { get; set; }

    public double? DurationTotal { get; set; }

    public double? DurationProcess { get; set; }

    public int? SlaTotal { get; set; }

    public bool SlaTotalFailed { get; set; }

    /// <summary>
    /// The retries the item's queue allows.
    /// </summary>
    public int MaxQueueRetries { get; set; }
}
