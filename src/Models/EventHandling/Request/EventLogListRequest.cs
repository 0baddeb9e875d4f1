/*
 * Paged event log list request using the event log filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.EventHandling.Request;

public sealed class EventLogListRequest : ListRequestBase<EventLogListFilter>;
