namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// An item to add to a data queue.
/// </summary>
public class DataQueueItemModelNew
{
    public DataQueueItemModelNew()
    {
    }

    public DataQueueItemModelNew(
        string data,
        int priority = 1,
        DateTime? postponeDate = null,
        DateTime? deadlineDate = null,
        string? comment = null,
        string? reference = null,
        bool? isReferenceUnique = null,
        string? inputData = null,
        string? table = null,
        bool? createNewQueue = false,
        int? slaTotal = null)
    {
        Data = data;
        Priority = priority;
        PostponeDate = postponeDate;
        DeadlineDate = deadlineDate;
        Comment = comment;
        Reference = reference;
        IsReferenceUnique = isReferenceUnique;
        InputData = inputData;
        Table = table;
        CreateNewQueue = createNewQueue;
        SlaTotal = slaTotal;
    }

    public string Data { get; set; } = null!;

    public int Priority { get; set; } = 1;

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    /// <summary>
    /// The item is refused when another item of the queue has the same reference.
    /// </summary>
    public bool? IsReferenceUnique { get; set; }

    public string? InputData { get; set; }

    public string? Table { get; set; }

    public bool IsDraft { get; set; }

    /// <summary>
    /// Creates the queue when no queue has the given name.
    /// </summary>
    public bool? CreateNewQueue { get; set; }

    public int? SlaTotal { get; set; }
}
