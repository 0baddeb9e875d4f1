namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of hosts (read-only list).
/// </summary>
public class HostFacadeListFilter : ListFilterBase;
