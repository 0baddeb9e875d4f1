namespace EVVIVIO.Master.Contracts.Requests.V2.Hosts;

/// <summary>
/// Filter of the host list: a search term and an access group.
/// </summary>
public class HostListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
