namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of users of the API.
/// </summary>
public class UserListFilter : ListFilterBase;
