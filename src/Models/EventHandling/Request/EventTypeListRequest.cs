/*
 * Paged event type list request using the event type filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.EventHandling.Request;

public sealed class EventTypeListRequest : ListRequestBase<EventTypeListFilter>;
