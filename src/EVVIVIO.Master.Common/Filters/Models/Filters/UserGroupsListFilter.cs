namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of user groups.
/// </summary>
public class UserGroupsListFilter : ListFilterBase;
