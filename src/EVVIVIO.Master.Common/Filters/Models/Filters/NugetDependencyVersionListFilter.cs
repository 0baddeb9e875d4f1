namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of versions of a NuGet feed package.
/// </summary>
public class NugetDependencyVersionListFilter : ListFilterBase;
