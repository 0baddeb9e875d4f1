/*
 * Wraps a ListItemsResult of access groups as a paged list response, passing the page size and
 * maintenance-mode flag straight to ListResponseBase.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Group.Response
{
    public class AccessGroupListResponse : ListResponseBase<AccessGroupListItem>
    {
        public AccessGroupListResponse(ListItemsResult<AccessGroupListItem> result, int pageSize, bool isMaintenanceModeActivated) :
            base(result, pageSize, isMaintenanceModeActivated)
        {
        }
    }
}
