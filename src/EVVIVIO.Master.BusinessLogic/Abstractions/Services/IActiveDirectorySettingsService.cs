using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IActiveDirectorySettingsService
{
    Task<bool> IsADEnabled();

    Task<bool> IsKerberosEnabled();

    /// <summary>
    /// The directory settings by type, each with its value or its decryption error.
    /// </summary>
    Task<Dictionary<SettingType, SettingValueModel>> GetSettingsDictAsync();

    /// <summary>
    /// Saves the settings and returns a description of the changed parameters for the audit.
    /// </summary>
    Task<string> UpdateAsync(ActiveDirectorySettingsViewModel settings);
}
