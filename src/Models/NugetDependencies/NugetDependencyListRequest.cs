/*
 * Binds a list request for NuGet dependencies, typed by NugetDependencyListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.NugetDependencies;

public class NugetDependencyListRequest : ListRequestBase<NugetDependencyListFilter>
{
}
