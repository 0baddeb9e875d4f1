/*
 * Page of AdminListItem rows with total count and page size; the caller's
 * isMaintenanceModeActivated flag is passed through to the base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public sealed class AdminListResponse : ListResponseBase<AdminListItem>
{
    public AdminListResponse(List<AdminListItem> items, long totalCount, int pageSize, bool isMaintenanceModeActivated) 
        : base(items, totalCount, pageSize, isMaintenanceModeActivated)
    {
    }
}
