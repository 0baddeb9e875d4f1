namespace EVVIVIO.Master.Contracts.Responses.V2.Hosts;

/// <summary>
/// An agent of a host in the host list, with its current action.
/// </summary>
public class HostListResponseAgentItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string Action { get; set; } = "";
}
