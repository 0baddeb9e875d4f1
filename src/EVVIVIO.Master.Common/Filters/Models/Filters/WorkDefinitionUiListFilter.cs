namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of work definitions.
/// </summary>
public class WorkDefinitionUiListFilter : ListFilterBase;
