using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IDataQueueListService
{
    Task<ListItemsResult<DataQueueListItem>> ListAsync(
        DataQueueListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<DataQueueListItem> StreamAsync(DataQueueListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    /// <summary>
    /// Id and name of every data queue, or of those of the given access group.
    /// </summary>
    Task<List<IdTitlePair>> ListAllDataQueuesAsync(long? accessGroupId = null);

    Task<DataQueue?> GetByIdAsync(long id);

    /// <summary>
    /// Creates the queue and returns its id.
    /// </summary>
    Task<long> AddAsync(DataQueueModelCreate model);

    Task UpdateAsync(DataQueueModelEdit model);

    Task DeleteAsync(long id);
}
