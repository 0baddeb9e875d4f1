/*
 * Wraps a page of SchedulerListItem rows with total count and page size, always passing false as
 * the last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Schedulers.Response;

public sealed class SchedulerListResponse : ListResponseBase<SchedulerListItem>
{
    public SchedulerListResponse(List<SchedulerListItem> items, long totalCount, int pageSize) : base(items,
        totalCount, pageSize, false)
    {
    }
}
