/*
 * Wraps a page of NugetDependencyListItem rows with total count and page size, always passing
 * false as the base's last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.NugetDependencies;

public sealed class NugetDependencyListResponse : ListResponseBase<NugetDependencyListItem>
{
    public NugetDependencyListResponse(List<NugetDependencyListItem> items, long totalCount, int pageSize) :
        base(items, totalCount, pageSize, false)
    {
    }
}
