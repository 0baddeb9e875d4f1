namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of file storage settings.
/// </summary>
public class WarehouseSettingsListFilter : ListFilterBase;
