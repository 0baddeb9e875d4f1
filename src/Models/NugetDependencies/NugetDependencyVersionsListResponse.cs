/*
 * Wraps a page of NugetDependencyVersionListItem rows with total count and page size, and always
 * passes false as the base's last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.NugetDependencies;

public class NugetDependencyVersionsListResponse : ListResponseBase<NugetDependencyVersionListItem>
{
    public NugetDependencyVersionsListResponse(List<NugetDependencyVersionListItem> items, long totalCount, int pageSize) : base(items, totalCount, pageSize, false)
    {
    }
}
