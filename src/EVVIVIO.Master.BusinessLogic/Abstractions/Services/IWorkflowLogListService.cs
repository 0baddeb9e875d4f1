/*
 * Lists workflow log entries as a skip/take page or as an async stream, narrowed by an optional
 * filter and ordered by sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkflowLogListService
{
    Task<ListItemsResult<WorkflowLogListItem>> ListAsync(WorkflowLogListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<WorkflowLogListItem> StreamAsync(WorkflowLogListFilter? filters, ListSortingModel[] sorters);
}
