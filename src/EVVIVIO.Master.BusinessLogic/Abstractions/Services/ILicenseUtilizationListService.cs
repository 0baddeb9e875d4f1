using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The use of robot licences by work items over time.
/// </summary>
public interface ILicenseUtilizationListService
{
    Task<ListItemsResult<LicenseUtilizationListItem>> ListAsync(
        LicenseUtilizationListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset,
        int skip,
        int take);

    IAsyncEnumerable<LicenseUtilizationListItem> StreamAsync(
        LicenseUtilizationListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset);

    /// <summary>
    /// The stored robot licence with the given licence UID; throws when there is none.
    /// </summary>
    Task<RobotLicense> GetLicenseByUid(string licenseUid);
}
