/*
 * Page of role rows with total count and page size; unlike the responses that hard-code false, it
 * passes the caller's isMaintenanceModeActivated flag to the base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Roles;

public class RoleListResponse : ListResponseBase<RolesListItem>
{
    public RoleListResponse(List<RolesListItem> items, long totalCount, int pageSize, bool isMaintenanceModeActivated) 
        : base(items, totalCount, pageSize, isMaintenanceModeActivated)
    {
    }
}
