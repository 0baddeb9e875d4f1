namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of user administration history.
/// </summary>
public class AdminHistoryListFilter : ListFilterBase;
