/*
 * Page of AdminHistoryListItem rows with total count and page size; the caller's
 * isMaintenanceModeActivated flag is passed through to the base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public sealed class AdminHistoryListResponse : ListResponseBase<AdminHistoryListItem>
{
    public AdminHistoryListResponse(List<AdminHistoryListItem> items, long totalCount, int pageSize, bool isMaintenanceModeActivated) 
        : base(items, totalCount, pageSize, isMaintenanceModeActivated)
    {
    }
}
