namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of roles.
/// </summary>
public class RolesListFilter : ListFilterBase;
