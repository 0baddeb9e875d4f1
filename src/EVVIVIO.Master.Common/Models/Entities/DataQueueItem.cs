/*
 * Entity for one item of a data queue: status, timing, priority, postpone and deadline dates,
 * retry and error details, data payloads, durations, SLA fields and attached files.
 * UpdateInputData is its one behaviour and replaces InputData with the JSON form of a dictionary.
 */
using System.Text.Json;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DataQueueItem : IEntity
{
    public long Id { get; set; }
    /// <summary>
    /// Foreign key for the Queue navigation below.
    /// </summary>
    public long DataQueueId { get; set; }
    public DataQueue Queue { get; set; } = null!;
    public QueueItemStatus Status { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime? ProcessStartTime { get; set; }
    public DateTime? ProcessEndTime { get; set; }
    public string? Data { get; set; }
    public int Priority { get; set; }
    public DateTime? PostponeDate { get; set; }
    public DateTime? DeadlineDate { get; set; }
    public string? Comment { get; set; }
    public DateTime? UpdateTime { get; set; }
    public string? Reference { get; set; }
    public QueueItemErrorType? ErrorType { get; set; }
    public string? ErrorComment { get; set; }
    public string? ErrorDetails { get; set; }
    public int? CurrentRetryNumber { get; set; }
    public DateTime? LastRetryTime { get; set; }
    public string? InputData { get; set; }
    public string? OutputData { get; set; }
    public string? Table { get; set; }
    public double? DurationTotal { get; set; }
    public double? DurationProcess { get; set; }
    /// <summary>
    /// Nullable SLA value; SlaTotalFailed is a separate flag that stays false until something sets
    /// it.
    /// </summary>
    public int? SlaTotal { get; set; }
    public bool SlaTotalFailed { get; set; }
    public List<DataQueueItemAttachmentFile> AttachmentFiles { get; set; } = new List<DataQueueItemAttachmentFile>();

    /// <summary>
    /// Stores the given values as the item's input data (a JSON object keyed by field id).
    /// </summary>
    public void UpdateInputData<TKey>(IDictionary<TKey, object> inputData)
    {
        // System.Text.Json writes the dictionary as one JSON object whose property names are the
        // keys as text, e.g. key 5 with value "abc" gives {"5":"abc"}; any earlier InputData is
        // overwritten, not merged.
        InputData = JsonSerializer.Serialize(inputData);
    }
}
