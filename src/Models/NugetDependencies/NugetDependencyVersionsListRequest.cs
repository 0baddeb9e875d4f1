/*
 * Sealed list request for NuGet dependency versions, typed by NugetDependencyVersionListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.NugetDependencies;

public sealed class NugetDependencyVersionsListRequest : ListRequestBase<NugetDependencyVersionListFilter>
{
}
