/*
 * Lists work item log entries as a skip/take page or as an async stream, with an optional filter
 * and sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkItemLogListService
{
    Task<ListItemsResult<WorkItemLogListItem>> ListAsync(WorkItemLogListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<WorkItemLogListItem> StreamAsync(WorkItemLogListFilter? filters, ListSortingModel[] sorters);
}
