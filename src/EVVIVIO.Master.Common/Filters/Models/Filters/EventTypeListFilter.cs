namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of custom event types.
/// </summary>
public class EventTypeListFilter : ListFilterBase;
