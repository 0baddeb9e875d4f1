namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of hosts.
/// </summary>
public class HostListFilter : ListFilterBase;
