/*
 * Lists event subscriptions in two ways: as one skip/take page, or as an async stream of every
 * matching row that the caller consumes item by item. It also switches a subscription active or
 * inactive by id. Cancellation tokens default to none.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;

public interface IEventSubscriptionListService
{
    Task<ListItemsResult<EventSubscriptionListItem>> ListAsync(
        EventSubscriptionListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<EventSubscriptionListItem> StreamAsync(EventSubscriptionListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task SetStatusAsync(long id, bool isActive, CancellationToken cancellationToken = default);
}
