/*
 * Sealed list request for user groups, typed by UserGroupsListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Tasks.Request;

public sealed class UserGroupsListRequest : ListRequestBase<UserGroupsListFilter>
{
}
