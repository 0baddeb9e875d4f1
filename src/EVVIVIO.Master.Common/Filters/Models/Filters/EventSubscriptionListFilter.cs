namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of event subscriptions.
/// </summary>
public class EventSubscriptionListFilter : ListFilterBase
{
    /// <summary>
    /// When set, only subscriptions of these access groups are listed.
    /// </summary>
    public IEnumerable<long> AllowedAccessGroupIds { get; set; }

    /// <summary>
    /// With AllowedAccessGroupIds set, also lists the subscriptions that have no access group.
    /// </summary>
    public bool IncludeSubscriptionsWithoutAccessGroup { get; set; }
}
