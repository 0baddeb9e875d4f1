using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Hosts with their agents, as the host screens and the V2 API list them.
/// </summary>
public interface IHostFacadeListService
{
    Task<ListItemsResult<HostFacadeListItem>> ListAsync(
        HostFacadeListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<HostFacadeListItem> StreamAsync(HostFacadeListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task<HostModelEdit?> GetByIdAsync(long id);
}
