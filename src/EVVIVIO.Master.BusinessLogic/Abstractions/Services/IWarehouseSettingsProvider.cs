using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Stored warehouse (external file storage) settings.
/// </summary>
public interface IWarehouseSettingsProvider
{
    /// <param name="timeZoneOffset">client time zone offset in hours, for the dates of the rows</param>
    Task<ListItemsResult<WarehouseSettingsViewModelListItem>> List(WarehouseSettingsListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset, int skip, int take);

    Task<WarehouseSetting?> GetById(long id);

    Task<WarehouseSetting> CreateAsync(WarehouseSettingsModel model);

    Task<WarehouseSetting> UpdateAsync(WarehouseSettingsModelEdit model);

    Task DeleteAsync(long id);
}
