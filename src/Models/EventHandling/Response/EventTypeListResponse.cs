/*
 * Paged event type list; the parameterless constructor gives an empty page with zero totals.
 */
using Master.Models.Common;

namespace Master.Models.EventHandling.Response;

public sealed class EventTypeListResponse : ListResponseBase<EventTypeListResponseItem>
{
    public EventTypeListResponse()
    {
    }

    /// <summary>
    /// The int totalSize widens to the base's long total.
    /// </summary>
    public EventTypeListResponse(List<EventTypeListResponseItem> items, int totalSize, int pageSize)
        : base(items, totalSize, pageSize)
    {
    }
}
