namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The host of a host row with its connection state and agent counts.
/// </summary>
public class HostFacadeListHostItem
{
    public long Id { get; set; }

    public string Name { get; set; }

    public bool IsConnect { get; set; }

    public int ConnectedAgentsCount { get; set; }

    public int MaxAgentsCount { get; set; }
}
