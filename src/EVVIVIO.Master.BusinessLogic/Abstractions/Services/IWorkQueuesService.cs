/*
 * Lists, reads, creates, updates and deletes work queues. It also returns a queue's task items in
 * the chosen statuses as API projections. Creation takes WorkQueueModelNew and returns the new id,
 * and GetAsync may return null.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkQueuesService
{
    /// <summary>
    /// The defaults of skip 0 and take int.MaxValue make a filter-only call return every matching
    /// queue.
    /// </summary>
    Task<ListItemsResult<WorkQueueListItem>> ListAsync(WorkQueueListFilter? filters, ListSortingModel[]? sorters = null, int skip = 0, int take = int.MaxValue);

    IAsyncEnumerable<WorkQueueListItem> StreamAsync(WorkQueueListFilter? filters, ListSortingModel[] sorters);

    Task<WorkQueueModel?> GetAsync(long id);

    Task<long> CreateAsync(WorkQueueModelNew model);

    Task UpdateAsync(WorkQueueModelEdit model);

    Task DeleteAsync(long id);

    /// <summary>
    /// The work items of the queue in the given statuses.
    /// </summary>
    Task<IEnumerable<TaskQueueItemModelApiProjection>> ListTaskQueueItemsByStatusesAsync(long workQueueId, TaskQueueItemStatus[] statuses);
}
