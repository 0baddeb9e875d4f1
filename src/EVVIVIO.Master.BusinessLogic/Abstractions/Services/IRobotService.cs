/*
 * Lists robot licenses as a page or a stream; both list calls take a showAllLicenses flag first.
 * GetCountAsync returns a single count.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Robot licences as a list.
/// </summary>
public interface IRobotService
{
    Task<ListItemsResult<RobotListItem>> ListAsync(bool showAllLicenses, RobotListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<RobotListItem> StreamAsync(bool showAllLicenses, RobotListFilter? filters, ListSortingModel[] sorters);

    Task<int> GetCountAsync();
}
