using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Items of a data queue as the queue details screen and the APIs handle them.
/// </summary>
public interface IDataQueueItemsService
{
    Task<ListItemsResult<DataQueueDetailsListItem>> ListAsync(
        DataQueueDetailsListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<DataQueueDetailsListItem> StreamAsync(DataQueueDetailsListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    /// <summary>
    /// The item with its queue loaded, or null.
    /// </summary>
    Task<DataQueueItem?> GetQueueItemAsync(long id);

    Task<DataQueueItem?> GetItemWithAttachmentAsync(long id);

    Task CancelQueueItem(long id, string? comment);

    /// <summary>
    /// Marks the item to be cancelled.
    /// </summary>
    Task PrepareCancelQueueItemAsync(long id);

    /// <summary>
    /// Marks the item to be cloned.
    /// </summary>
    Task PrepareCloneQueueItemAsync(long id);

    /// <summary>
    /// Clones the item as it is.
    /// </summary>
    Task CloneQueueItemAsync(long id);

    /// <summary>
    /// Clones the item with the values edited on the clone screen.
    /// </summary>
    Task CloneQueueItemAsync(DataQueueItemModelClone model);

    /// <summary>
    /// Clones the item with the given changes and returns the id of the new item.
    /// </summary>
    Task<long> CloneQueueItemAsync(DataQueueItemModelCloneV2 model);
}
