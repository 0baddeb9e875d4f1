namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of user groups (read-only list).
/// </summary>
public class UserGroupsFacadeListFilter : ListFilterBase;
