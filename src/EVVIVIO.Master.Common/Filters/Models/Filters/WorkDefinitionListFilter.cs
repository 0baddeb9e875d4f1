namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of work definitions of the API.
/// </summary>
public class WorkDefinitionListFilter : ListFilterBase;
