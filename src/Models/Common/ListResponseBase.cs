/*
 * Base for paged list responses, holding one page of items, the total count, the last page number
 * and a maintenance flag. It can be filled from raw values or from a list result.
 */
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Common;

public abstract class ListResponseBase<TItem> where TItem : class
{
    protected ListResponseBase()
    {
        // Starts with an empty list, so Data is not null after this constructor.
        Data = [];
    }

    protected ListResponseBase(
        List<TItem> items,
        long totalCount,
        int pageSize,
        bool isMaintenanceModeActivated = false)
    {
        Data = items;
        // Rounds up: a total of 45 with a page size of 20 gives 2.25, so Last_page is 3, and a
        // total of 0 gives 0.
        Last_page = (int)Math.Ceiling((double)totalCount / pageSize);
        Total = totalCount;
        IsMaintenanceModeActivated = isMaintenanceModeActivated;
    }

    protected ListResponseBase(ListItemsResult<TItem> result, int pageSize, bool isMaintenanceModeActivated = false)
    {
        Data = result.Items;
        // Uses the same rounding as the raw-value constructor, with the total taken from the
        // result.
        Last_page = (int)Math.Ceiling((double)result.Total / pageSize);
        Total = result.Total;
        IsMaintenanceModeActivated = isMaintenanceModeActivated;
    }

    public List<TItem> Data { get; init; }

    public int Last_page { get; init; }

    public long Total { get; init; }

    public bool IsMaintenanceModeActivated { get; init; }
}
