namespace EVVIVIO.Master.Contracts.Requests.V2.EventSubscriptions;

/// <summary>
/// Filter of the event subscription list: a search term and an access group.
/// </summary>
public class EventSubscriptionListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
