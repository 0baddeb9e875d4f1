namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of versions of a dependency.
/// </summary>
public class DependencyVersionListFilter : ListFilterBase;
