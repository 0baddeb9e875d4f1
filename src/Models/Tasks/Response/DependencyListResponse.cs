/*
 * Wraps a page of DependencyListItem rows with total count and page size, always passing false as
 * the last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public sealed class DependencyListResponse : ListResponseBase<DependencyListItem>
{
    public DependencyListResponse(List<DependencyListItem> items, long totalCount, int pageSize) 
        : base(items, totalCount, pageSize, false)
    {
    }
}
