namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of document processing jobs.
/// </summary>
public class IdpProcessListFilter : ListFilterBase;
