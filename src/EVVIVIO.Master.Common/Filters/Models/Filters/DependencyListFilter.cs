namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of dependencies.
/// </summary>
public class DependencyListFilter : ListFilterBase;
