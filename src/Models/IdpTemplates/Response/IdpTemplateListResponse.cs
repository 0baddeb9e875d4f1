/*
 * Wraps a ListItemsResult of IdpTemplateListItem rows as a paged list response, always passing
 * false as the third base argument.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.IdpTemplates.Response
{
    public sealed class IdpTemplateListResponse : ListResponseBase<IdpTemplateListItem>
    {
        public IdpTemplateListResponse(ListItemsResult<IdpTemplateListItem> result, int pageSize) :
            base(result, pageSize, false)
        {
        }
    }
}
