using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// Filter for reading the items of a named queue; a null value filters nothing.
/// </summary>
public class QueueItemFilterApiInputData
{
    public string QueueName { get; set; } = null!;

    public int MaxItems { get; set; } = 100;

    /// <summary>
    /// Status names, comma separated.
    /// </summary>
    public string? Statuses { get; set; }

    public DateTime? CreationStartDate { get; set; }

    public DateTime? CreationEndDate { get; set; }

    public int? Priority { get; set; }

    public string? Reference { get; set; }

    public string? Comment { get; set; }

    public QueueItemErrorType? ErrorType { get; set; }

    public string? ErrorComment { get; set; }

    /// <summary>
    /// When true, the reference is matched by prefix instead of exact value.
    /// </summary>
    public bool? UseReferenceStartsWith { get; set; }

    public int? SkipItems { get; set; }
}
