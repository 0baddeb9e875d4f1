/*
 * Paged request for event subscriptions using the subscription filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.EventHandling.Request;

public sealed class EventSubscriptionListRequest : ListRequestBase<EventSubscriptionListFilter>;
