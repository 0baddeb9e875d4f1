/*
 * Query model for listing one data queue's items. The queue id and status list are required;
 * creation dates, priority, reference, comment and error fields narrow the set, and MaxItems with
 * SkipCount page it.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// Which items of a queue to list; null values do not filter.
/// </summary>
public class QueueItemsModelFilters
{
    /// <summary>
    /// Dates and priority must be passed but may be null, and the other fields have defaults. For
    /// example, new(7, "new", null, null, null) asks for at most 100 items, with no skip count and
    /// UseReferenceStartsWith false.
    /// </summary>
    public QueueItemsModelFilters(
        long dataQueueId,
        string statuses,
        DateTime? creationStartDate,
        DateTime? creationEndDate,
        int? priority,
        string? reference = null,
        bool? useReferenceStartsWith = false,
        string? comment = null,
        QueueItemErrorType? errorType = null,
        string? errorComment = null,
        int maxItems = 100,
        int? skipCount = null)
    {
        DataQueueId = dataQueueId;
        Statuses = statuses;
        CreationStartDate = creationStartDate;
        CreationEndDate = creationEndDate;
        Priority = priority;
        Reference = reference;
        UseReferenceStartsWith = useReferenceStartsWith;
        Comment = comment;
        ErrorType = errorType;
        ErrorComment = errorComment;
        MaxItems = maxItems;
        SkipCount = skipCount;
    }

    public long DataQueueId { get; set; }

    /// <summary>
    /// Status names separated by commas ("new,ready").
    /// </summary>
    public string Statuses { get; set; }

    public DateTime? CreationStartDate { get; set; }

    public DateTime? CreationEndDate { get; set; }

    public int? Priority { get; set; }

    public string? Reference { get; set; }

    /// <summary>
    /// Although it is nullable, the constructor defaults it to false rather than null.
    /// </summary>
    public bool? UseReferenceStartsWith { get; set; }

    public string? Comment { get; set; }

    public QueueItemErrorType? ErrorType { get; set; }

    public string? ErrorComment { get; set; }

    /// <summary>
    /// Set to 100 unless the caller passes another value.
    /// </summary>
    public int MaxItems { get; set; }

    public int? SkipCount { get; set; }
}
