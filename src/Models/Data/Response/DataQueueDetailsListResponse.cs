/*
 * Paged data queue detail response; the maintenance flag stays false through the base default.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Data.Response;

public sealed class DataQueueDetailsListResponse(
        List<DataQueueDetailsListItem> items,
        long totalCount,
        int pageSize) : ListResponseBase<DataQueueDetailsListItem>(items, totalCount, pageSize);
