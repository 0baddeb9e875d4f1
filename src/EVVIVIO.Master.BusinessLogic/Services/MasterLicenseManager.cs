using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The master licence as the licence library judges it.
/// </summary>
public class MasterLicenseManager : IMasterLicenseManager
{
    public const string ValidUntilKey = "License is valid until";
    public const string AbsentKey = "AbsentLicenseMessage";

    /// <summary>
    /// The message is a localization key with, for a valid licence, its end date; otherwise the
    /// library's reason is the key.
    /// </summary>
    public Task<LicenseViewModel> GetMasterLicenseValidationResultAsync(string? license)
    {
        var info = LicenseLibrary.Parse(typeof(LicenseEntity), license);
        var message = info.Status switch
        {
            LicenseStatus.Valid or LicenseStatus.AboutToExpire when info.Entity != null =>
                (ValidUntilKey, info.Entity.StopDate.ToString("d", CultureInfo.CurrentCulture)),
            LicenseStatus.NotFound => (AbsentKey, string.Empty),
            _ => (info.ValidationMsg ?? AbsentKey, string.Empty),
        };
        return Task.FromResult(new LicenseViewModel { Status = info.Status, Message = message });
    }
}
