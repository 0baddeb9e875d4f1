namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the read-only host list: the host with its agents and access group.
/// </summary>
public class HostFacadeListItem : HostListItem;
