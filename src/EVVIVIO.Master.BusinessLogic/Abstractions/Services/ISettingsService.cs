/*
 * Reads and changes the maintenance mode and starts the maintenance, emergency or normal mode
 * processes. It also stores and reads setting values by SettingType, either as raw strings or as
 * Setting entities.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface ISettingsService
{
    Task<MaintenanceMode> GetMaintenanceModeAsync();

    Task SetMaintenanceModeAsync(MaintenanceMode mode);

    Task MaintenanceModeProcessStartAsync(MaintenanceModeParams maintenanceModeParams);

    Task EmergencyModeProcessStartAsync();

    Task NormalModeProcessStartAsync();

    Task<MaintenanceStatus> GetMaintenanceStatusAsync();

    /// <summary>
    /// Stores the value of the setting and returns the previous one.
    /// </summary>
    Task<string> UpdateSettingsRecord(SettingType settingType, string value);

    /// <summary>
    /// Returns the stored value as text, while GetSettingAsync returns the whole entity or null.
    /// </summary>
    Task<string> GetSettingsRecordAsync(SettingType settingType);

    Task<Setting?> GetSettingAsync(SettingType settingType);

    Task<int> GetCsvExportLimitAsync();
}
