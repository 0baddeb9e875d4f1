/*
 * Returns one page of event log entries. The filter and sorters are optional, skip and take pick
 * the slice, and this call takes no cancellation token.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;

public interface IEventLogListService
{
    Task<ListItemsResult<EventLogListItem>> ListAsync(
        EventLogListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);
}
