/*
 * Lists workflow history entries as a skip/take page or as an async stream, narrowed by an
 * optional filter and ordered by sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkflowHistoryListService
{
    Task<ListItemsResult<WorkflowHistoryListItem>> ListAsync(WorkflowHistoryListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<WorkflowHistoryListItem> StreamAsync(WorkflowHistoryListFilter? filters, ListSortingModel[] sorters);
}
