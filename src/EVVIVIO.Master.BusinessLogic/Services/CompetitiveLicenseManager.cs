using EVVIVIO.Master.BusinessLogic.Abstractions.Models.CompetitiveLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Utilities.QLicenseCore;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Robot licences as the licence library judges them, and their release when an agent goes away.
/// </summary>
public class CompetitiveLicenseManager : ICompetitiveLicenseManager
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public CompetitiveLicenseManager(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// The licences of the user's access groups that have not expired and that the library finds
    /// valid.
    /// </summary>
    public async Task<IEnumerable<RobotLicense>> GetValidRobotLicensesAsync()
    {
        var today = DateTime.UtcNow.Date;
        var licenses = await _database.QueryAsync<RobotLicense>(q => q.Where(l => l.ExpirationDateEnd >= today).ToListAsync(), user: _user);
        return licenses.Where(l => LicenseLibrary.IsUsable(ValidateRobotLicense(l.License ?? string.Empty))).ToList();
    }

    public LicenseInfo ValidateRobotLicense(string license) => LicenseLibrary.Parse(typeof(CompetetiveRobotLicense), license);

    /// <summary>
    /// Ends every open use of a licence taken by the named agent or user.
    /// </summary>
    public async Task UnlockAllLicensesAsync(UnlockLicensesRequest request)
    {
        var open = await _database.QueryAsync<LicenseUtilization>(q => q
            .Where(u => u.UtilizeEndTime == null && u.LicenseRequester == request.UserName)
            .ToListAsync());
        if (open.Count == 0)
        {
            return;
        }

        var now = DateTime.UtcNow;
        await _database.RunInTransactionAsync(async db =>
        {
            foreach (var utilization in open)
            {
                utilization.UtilizeEndTime = now;
                db.Update(utilization);
            }

            await db.CommitAsync();
        });
    }
}
