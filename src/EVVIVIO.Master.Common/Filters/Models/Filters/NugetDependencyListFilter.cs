namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of NuGet feed packages.
/// </summary>
public class NugetDependencyListFilter : ListFilterBase;
