/*
 * Paged list request for IdpProcessListItem rows, filtered by IdpProcessListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Projects.Request
{
    public sealed class IdpProcessListRequest : ListRequestBase<IdpProcessListFilter>
    {
    }
}
