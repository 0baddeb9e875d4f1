/*
 * Streams access groups that match an optional filter, in optional sorter order, and passes the
 * caller's time-zone offset along to the listing.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAccessGroupsListService
{
    IAsyncEnumerable<AccessGroupListItem> StreamAsync(
        AccessGroupListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset);
}
