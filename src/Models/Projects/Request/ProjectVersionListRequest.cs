/*
 * Paged list request for project versions, filtered by ProjectVersionListFilter, with no added
 * members.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Projects.Request
{
    public sealed class ProjectVersionListRequest : ListRequestBase<ProjectVersionListFilter>
    {
    }
}
