namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of access groups.
/// </summary>
public class AccessGroupListFilter : ListFilterBase;
