/*
 * Builds a user group facade page straight from a ListItemsResult plus page size, always passing
 * false as the base's last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.UserGroupsFacade.Response;

public sealed class UserGroupFacadesListResponse : ListResponseBase<UserGroupFacadesListItem>
{
    public UserGroupFacadesListResponse(ListItemsResult<UserGroupFacadesListItem> result, int pageSize) : base(result, pageSize, false)
    { 
    }
}
