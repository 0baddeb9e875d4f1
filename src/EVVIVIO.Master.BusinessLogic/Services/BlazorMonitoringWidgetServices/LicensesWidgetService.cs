/*
 * Sorts the robot licences returned for the current user into three items: in use, free and
 * invalid. Licences are loaded with their utilizations and the first two groups are counted in
 * memory. The invalid item takes whatever is left, so the three values always sum to the number of
 * licences.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using EVVIVIO.Utilities.QLicenseCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// The robot licences the user may see: in use, free and valid, not valid (as the licence library
/// reads them).
/// </summary>
public class LicensesWidgetService : ILicensesWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ICompetitiveLicenseManager _licenseManager;

    public LicensesWidgetService(IMasterDatabaseFactory database, IMasterUser user, ICompetitiveLicenseManager licenseManager)
    {
        _database = database;
        _user = user;
        _licenseManager = licenseManager;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<IEnumerable<MonitoringDataItem>> GetLicensesCurrentStateDataAsync(CancellationToken cancellationToken)
    {
        var licenses = await _database.QueryAsync<RobotLicense>(q => q.Include(l => l.Utilizations).ToListAsync(cancellationToken),
            user: _user, cancellationToken: cancellationToken);
        // A licence is in use while any of its utilizations has no end time.
        var inUse = licenses.Count(l => l.Utilizations.Any(u => u.UtilizeEndTime == null));
        // All is true for a licence that was never used, so such a licence is free when valid;
        // licences in use never reach IsValid. Example: 5 licences, 2 with an open utilization, 2
        // unused and valid and 1 unused and expired give 2, 2 and 1.
        var free = licenses.Count(l => l.Utilizations.All(u => u.UtilizeEndTime != null) && IsValid(l));
        return
        [
            Item("InUse", inUse, MonitoringSectorColor.Violet),
            Item("Free", free, MonitoringSectorColor.Green),
            Item("Invalid", licenses.Count - inUse - free, MonitoringSectorColor.Gray),
        ];
    }

    /// <summary>
    /// A missing licence string is validated as an empty one; AboutToExpire still counts as valid.
    /// </summary>
    private bool IsValid(RobotLicense license) =>
        _licenseManager.ValidateRobotLicense(license.License ?? string.Empty).Status is LicenseStatus.Valid or LicenseStatus.AboutToExpire;

    private MonitoringDataItem Item(string key, int value, System.Drawing.Color color) =>
        new() { Label = Localizer.Label(key), Value = value, Color = color, Link = "/RobotLicenses" };
}
