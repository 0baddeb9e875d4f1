/*
 * Wraps a page of DependencyVersionListItem rows with total count and page size, and always passes
 * false as the last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public sealed class DependencyVersionsListResponse : ListResponseBase<DependencyVersionListItem>
{
    public DependencyVersionsListResponse(List<DependencyVersionListItem> items, long totalCount, int pageSize) 
        : base(items, totalCount, pageSize, false)
    {
    }
}
