/*
 * Returns one page of custom event types. The optional filter narrows the rows, the optional
 * sorters order them, skip and take select the slice, and the call can be cancelled.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;

public interface ICustomEventTypeListService
{
    Task<ListItemsResult<EventTypeListItem>> ListAsync(
        EventTypeListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take,
        CancellationToken cancellationToken);
}
