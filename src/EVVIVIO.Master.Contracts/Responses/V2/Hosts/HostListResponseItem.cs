namespace EVVIVIO.Master.Contracts.Responses.V2.Hosts;

/// <summary>
/// A host of the list with its connection state and agents.
/// </summary>
public class HostListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsConnected { get; set; }

    public long? AccessGroupId { get; set; }

    public int ConnectedAgentsCount { get; set; }

    public int MaxAgentsCount { get; set; }

    public List<HostListResponseAgentItem> Agents { get; set; } = [];
}
