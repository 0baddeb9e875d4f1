using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IHostListService
{
    Task<ListItemsResult<HostListItem>> ListAsync(
        HostListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    IAsyncEnumerable<HostListItem> StreamAsync(HostListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task<HostModelEdit?> GetByIdAsync(long id);

    /// <summary>
    /// Creates the host and returns its id.
    /// </summary>
    Task<long?> CreateAsync(HostModelNew model);

    /// <summary>
    /// Saves the host; false when there was nothing to update.
    /// </summary>
    Task<bool> UpdateAsync(HostModelEdit model);

    Task<HostDeleteResult> DeleteByIdAsync(long id);

    /// <summary>
    /// The bearer token of the host with the given machine key; throws when there is none.
    /// </summary>
    Task<HostTokenModel> GetTokenAsync(Guid hostKey);
}
