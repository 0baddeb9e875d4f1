/*
 * Paged data queue list response with no maintenance flag parameter, so the flag is always false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Data.Response;

public sealed class DataQueueListResponse : ListResponseBase<DataQueueListItem>
{
    public DataQueueListResponse(
        List<DataQueueListItem> items,
        long totalCount,
        int pageSize) : base(items, totalCount, pageSize)
    {
    }
}
