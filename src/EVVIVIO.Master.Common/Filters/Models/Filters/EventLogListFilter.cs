namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of event log.
/// </summary>
public class EventLogListFilter : ListFilterBase;
