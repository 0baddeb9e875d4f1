/*
 * Wraps a page of ScheduleDefinitionListItem rows with total count and page size, always passing
 * false as the base's last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.ScheduleTypes.Response;

public sealed class ScheduleDefinitionListResponse : ListResponseBase<ScheduleDefinitionListItem>
{
    public ScheduleDefinitionListResponse(List<ScheduleDefinitionListItem> items, long totalCount, int pageSize) : base(items,
        totalCount, pageSize, false)
    {
    }
}
