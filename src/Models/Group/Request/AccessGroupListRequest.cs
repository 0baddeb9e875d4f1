/*
 * Paged list request for access groups, filtered by AccessGroupListFilter, with no added members.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Group.Request
{
    public sealed class AccessGroupListRequest : ListRequestBase<AccessGroupListFilter>
    {
    }
}
