/*
 * Paged list request for IdpTemplateListItem rows, filtered by IdpTemplateListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Projects.Request
{
    public sealed class IdpTemplateListRequest : ListRequestBase<IdpTemplateListFilter>
    {
    }
}
