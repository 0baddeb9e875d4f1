/*
 * Declares the warehouse settings list request, filtered by WarehouseSettingsListFilter, and its
 * paged response, which passes items, total count, page size and the maintenance-mode flag
 * unchanged to the shared list base.
 */
using System.Collections.Generic;
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Warehouse;

public sealed class SettingsListRequest : ListRequestBase<WarehouseSettingsListFilter>;

public class SettingsListResponse(List<WarehouseSettingsViewModelListItem> items, long totalCount, int pageSize, bool isMaintenanceModeActivated) : ListResponseBase<WarehouseSettingsViewModelListItem>(items, totalCount, pageSize, isMaintenanceModeActivated);
