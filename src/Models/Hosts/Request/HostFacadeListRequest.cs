/*
 * Two paged list requests, one for host facades and one for hosts, each bound to its own filter
 * type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Hosts.Request
{
    public sealed class HostFacadeListRequest : ListRequestBase<HostFacadeListFilter>
    {
    }
    
    public sealed class HostListRequest : ListRequestBase<HostListFilter>
    {
    }
}
