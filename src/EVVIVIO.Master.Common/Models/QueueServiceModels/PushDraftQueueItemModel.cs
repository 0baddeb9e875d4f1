namespace EVVIVIO.Master.Common.Models.QueueServiceModels;

/// <summary>
/// A draft item to add to the named queue; its input data is completed later.
/// </summary>
public class PushDraftQueueItemModel
{
    public string QueueName { get; set; } = null!;

    public string Data { get; set; } = null!;

    public string? InputData { get; set; }

    public int Priority { get; set; }

    public DateTime? PostponeDate { get; set; }

    public DateTime? DeadlineDate { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public bool IsReferenceUnique { get; set; }

    public int? SlaTotal { get; set; }

    public string? Table { get; set; }
}
