/*
 * Lists work items as a page or a stream, and loads work item entities one at a time or many ids
 * at once.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkItemsListService
{
    Task<ListItemsResult<WorkItemListItem>> ListAsync(WorkItemFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<WorkItemListItem> StreamAsync(WorkItemFilter? filters, ListSortingModel[] sorters);

    /// <summary>
    /// This single lookup may return null, while GetByIdsAsync fetches many ids in one call.
    /// </summary>
    Task<WorkItem?> GetByIdAsync(long id);

    Task<List<WorkItem>> GetByIdsAsync(IEnumerable<long> ids);
}
