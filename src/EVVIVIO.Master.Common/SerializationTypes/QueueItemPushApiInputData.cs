namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// An item to add to a named data queue; omitted values let the server choose.
/// </summary>
public class QueueItemPushApiInputData
{
    public string QueueName { get; set; } = null!;

    public string? Data { get; set; }

    public string? InputData { get; set; }

    public string? Table { get; set; }

    public int? Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    /// <summary>
    /// Asks that the reference be unique within the queue.
    /// </summary>
    public bool? IsReferenceUnique { get; set; }

    public int? SlaTotal { get; set; }
}
