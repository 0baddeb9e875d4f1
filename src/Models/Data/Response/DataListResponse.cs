/*
 * Paged parameter list response; it leaves the maintenance flag at the base default of false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Data.Response;

public sealed class DataListResponse : ListResponseBase<RpaParameterListItem>
{
    public DataListResponse(
        List<RpaParameterListItem> items,
        long totalCount,
        int pageSize) : base(items, totalCount, pageSize)
    {
    }
}
