namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;

/// <summary>
/// What the next item taken from a queue must match; null values match any item.
/// </summary>
public class DataQueueItemParameters
{
    public DataQueueItemParameters(string? reference = null, int? priority = null, string? comment = null, bool useReferenceStartsWith = false)
    {
        Reference = reference;
        Priority = priority;
        Comment = comment;
        UseReferenceStartsWith = useReferenceStartsWith;
    }

    public string? Reference { get; set; }

    public int? Priority { get; set; }

    public string? Comment { get; set; }

    /// <summary>
    /// Matches items whose reference starts with Reference instead of equalling it.
    /// </summary>
    public bool UseReferenceStartsWith { get; set; }
}
