/*
 * Wraps ListItemsResult pages of host facades and of hosts as list responses. Both constructors
 * pass false for the flag that AccessGroupListResponse takes as isMaintenanceModeActivated.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Hosts.Response
{
    public sealed class HostFacadeListResponse : ListResponseBase<HostFacadeListItem>
    {
        public HostFacadeListResponse(ListItemsResult<HostFacadeListItem> result, int pageSize) :
            base(result, pageSize, false)
        {
        }
    }

    public sealed class HostListResponse : ListResponseBase<HostListItem>
    {
        public HostListResponse(ListItemsResult<HostListItem> result, int pageSize) :
            base(result, pageSize, false)
        {
        }
    }
}
