namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of data queues.
/// </summary>
public class DataQueueListFilter : ListFilterBase;
