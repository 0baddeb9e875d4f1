/*
 * Wraps a page of UserGroupListItem rows with total count and page size, always passing false as
 * the last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public sealed class UserGroupsListResponse : ListResponseBase<UserGroupListItem>
{
    public UserGroupsListResponse(List<UserGroupListItem> items, long totalCount, int pageSize) : base(items, totalCount, pageSize, false)
    {
    }
}
