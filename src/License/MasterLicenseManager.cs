/*
 * Validates a Master license string with the Master public key and the UID from the first license
 * configuration row, then builds a view model. The view model also carries a localized status
 * message. GetMasterLicenseValidationResultAsync first validates, then formats the message from
 * the result, and then reads the configuration again for the Master UID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Master.Data;
using Master.Models;
using Master.ViewModels;
using QLicenseCore;

namespace Master.License;

public class MasterLicenseManager
{
    /// <summary>
    /// Only licenses signed for the Master certificate can be parsed with this key.
    /// </summary>
    private byte[] publicKey;
    private RobotizationDbContextBase _db;
    private IStringLocalizer<SharedResource> _localizer;

    public MasterLicenseManager(DbContextInstance dbContextInstance, IStringLocalizer<SharedResource> localizer)
    {
        _db = dbContextInstance.GetRobotizationDbContext();
        _localizer = localizer;
        publicKey = LicenseCertificates.MasterPublicKey;
    }

    /// <summary>
    /// Возвращает информацию о лицензии Мастера.
    /// </summary>
    /// <returns>LicenseInfo</returns>
    public virtual LicenseInfo ValidateMasterLicense(string license)
    {
        // An empty license string or a missing configuration row yields default(LicenseInfo)
        // without parsing.
        var masterLicConfig = _db.MasterLicenseConfig.FirstOrDefault();
        if (!string.IsNullOrEmpty(license) && masterLicConfig != null)
            return LicenseHandler.ParseLicenseFromBASE64String(
                typeof(MasterLicense), license, publicKey, masterLicConfig.LicenseUID);
        return default(LicenseInfo);
    }


    /// <summary>
    /// Форматирования сообщения о лицензии
    /// </summary>
    private string GetValidationMessage(LicenseInfo licenseInfo)
    {
        // A valid license gets the localized prefix and its stop date in the current culture's
        // short format. Other statuses use a fixed message or the validator's own message as the
        // lookup key.
        if (licenseInfo.Status == LicenseStatus.Valid)
            return _localizer["License is valid until"].Value + " " + licenseInfo.Entity.StopDate.ToShortDateString();
        else if (licenseInfo.Status == LicenseStatus.NotFound)
            return _localizer["AbsentLicenseMessage"].Value;
        else
            return _localizer[licenseInfo.ValidationMsg].Value;
    }

    public async Task<LicenseViewModel> GetMasterLicenseValidationResultAsync(string license)
    {
        // The message is derived from this result, so validation must precede formatting.
        var licInfo = ValidateMasterLicense(license);
        string message = GetValidationMessage(licInfo);

        // Read separately so MasterUID is filled even when the license itself did not parse.
        var masterLicenseConfig = await _db.MasterLicenseConfig.FirstOrDefaultAsync();

        // LicenseExists only tests for null, so an empty string counts as existing although
        // validation skipped it. Date, type and UID fields fall back to null or NotFound when no
        // entity was parsed.
        var licenseViewModel = new LicenseViewModel
        {
            Message = message,
            LicenseExists = license != null,
            StartDate = licInfo.Entity?.StartDate,
            StopDate = licInfo.Entity?.StopDate,
            Status = licInfo.Status,
            LicenseType = licInfo.Entity != null ? licInfo.Entity.LicenseType : LicenseTypes.NotFound,
            LicenseUID = licInfo.Entity?.UID,
            MasterUID = masterLicenseConfig?.LicenseUID
        };

        return licenseViewModel;
    }
    
}
