/*
 * Returns IDP templates either as one skip/take page or as an async stream of all rows that match
 * the optional filter, ordered by the optional sorters.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IIdpTemplateListService
{
    Task<ListItemsResult<IdpTemplateListItem>> ListAsync(
        IdpTemplateListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<IdpTemplateListItem> StreamAsync(IdpTemplateListFilter? filter, IEnumerable<ListSortingModel>? sorters);
}
