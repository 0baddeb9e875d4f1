namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of users.
/// </summary>
public class AdminListFilter : ListFilterBase;
