/*
 * Wraps a page of AgentGroupListItem rows with total count and page size, always passing false as
 * the last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Request;

public sealed class AgentGroupsListResponse : ListResponseBase<AgentGroupListItem>
{
    public AgentGroupsListResponse(List<AgentGroupListItem> items, long totalCount, int pageSize) : base(items, totalCount, pageSize, false)
    {
    }
}
