/*
 * Lists roles as one skip/take page or as an async stream, both narrowed by an optional filter and
 * ordered by the given sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRoleListService
{
    Task<ListItemsResult<RolesListItem>> ListAsync(RolesListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<RolesListItem> StreamAsync(RolesListFilter? filters, ListSortingModel[] sorters);
}
