/*
 * Wraps a ListItemsResult of IdpProcessListItem rows as a paged list response, always passing
 * false as the third base argument.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.IdpTemplates.Response
{
    public sealed class IdpProcessListResponse : ListResponseBase<IdpProcessListItem>
    {
        public IdpProcessListResponse(ListItemsResult<IdpProcessListItem> result, int pageSize) :
            base(result, pageSize, false)
        {
        }
    }
}
