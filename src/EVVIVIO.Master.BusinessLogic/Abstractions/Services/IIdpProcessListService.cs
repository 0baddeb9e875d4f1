/*
 * Returns IDP processes either as one skip/take page or as an async stream of all rows that match
 * the optional filter, ordered by the optional sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IIdpProcessListService
{
    Task<ListItemsResult<IdpProcessListItem>> ListAsync(
        IdpProcessListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<IdpProcessListItem> StreamAsync(IdpProcessListFilter? filter, IEnumerable<ListSortingModel>? sorters);
}
