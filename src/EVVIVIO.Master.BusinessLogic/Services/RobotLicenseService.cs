/*
 * Stores, renames and deletes robot licences and finds free licence names, checking each change
 * against what the current user may see. Visibility is checked with the injected user before a
 * write. The write itself runs in a transaction that loads the row by id alone, so
 * EnsureVisibleAsync must come first. Deletion is refused while a utilization is open or a work
 * queue link exists. BulkDeleteAsync reuses the single delete and records an outcome for each id
 * instead of stopping at the first failure.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RobotLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Stored robot licences. Whether a licence is valid is decided where it is read
/// (<see cref="ICompetitiveLicenseManager"/>), not here.
/// </summary>
public class RobotLicenseService : IRobotLicenseService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public RobotLicenseService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// The name of the licence of a series with the given suffix.
    /// </summary>
    public static string LicenseName(string series, int suffix) => $"{series}-{suffix}";

    /// <summary>
    /// Inserts every model and commits once at the end of the transaction. SpecifyKind marks the
    /// dates as UTC, which keeps their clock value and only changes the Kind.
    /// </summary>
    public Task AddAsync(IEnumerable<RobotLicenseModel> robotLicenses) => _database.RunInTransactionAsync(async db =>
    {
        foreach (var model in robotLicenses)
        {
            db.Insert(new RobotLicense
            {
                Name = model.Name,
                LicenseUid = model.LicenseUid,
                LicenseType = model.LicenseType,
                ExpirationDateStart = DateTime.SpecifyKind(model.ExpirationDateStart, DateTimeKind.Utc),
                ExpirationDateEnd = DateTime.SpecifyKind(model.ExpirationDateEnd, DateTimeKind.Utc),
                License = model.License,
                AccessGroupId = model.AccessGroupId,
            });
        }

        await db.CommitAsync();
    });

    public async Task<int> GetUniqueLicenseNameAsync(string series, int suffix)
    {
        // LicenseName(series, 0) is "series-0", and dropping its last character leaves the
        // "series-" prefix, so all names of the series come back in one query and the search runs
        // in memory. For series "R", suffix 1 and taken names R-1 and R-2, the loop tries 1, 2 and
        // 3 and returns 3.
        var prefix = LicenseName(series, 0)[..^1];
        var taken = (await _database.QueryAsync<RobotLicense, List<string?>>(q =>
                q.Where(l => l.Name != null && l.Name.StartsWith(prefix)).Select(l => l.Name).ToListAsync()))
            .ToHashSet();
        while (taken.Contains(LicenseName(series, suffix)))
        {
            suffix++;
        }

        return suffix;
    }

    public Task<bool> CheckLicenseUidExistsAsync(string licenseUid) => _database.HasAnyAsync<RobotLicense>(l => l.LicenseUid == licenseUid);

    /// <summary>
    /// Reads with the current user, so a licence the user may not see comes back as null.
    /// </summary>
    public Task<RobotLicense?> GetByIdAsync(long id) => _database.GetByIdAsync<RobotLicense>(id, user: _user);

    /// <summary>
    /// Changes the name and the access group; the licence itself stays as uploaded.
    /// </summary>
    public async Task UpdateAsync(RobotLicenseModel robotLicense)
    {
        // The lookup in the transaction is given no user, so this check is what keeps a hidden
        // licence from being renamed; it throws the same not-found error as a missing one.
        await EnsureVisibleAsync(robotLicense.Id);
        await _database.RunInTransactionAsync(async db =>
        {
            // The not-found branch covers a row removed between the visibility check and this
            // lookup.
            var stored = await db.FindAsync<RobotLicense>(l => l.Id == robotLicense.Id)
                         ?? throw new ItemNotFoundException($"Robot license {robotLicense.Id} not found");
            stored.Name = robotLicense.Name;
            stored.AccessGroupId = robotLicense.AccessGroupId;
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Refused while the licence is in use or bound to a work queue.
    /// </summary>
    public async Task DeleteAsync(long id)
    {
        await EnsureVisibleAsync(id);
        // A utilization without UtilizeEndTime counts as open, so a licence whose utilizations
        // have all ended may be deleted.
        if (await _database.HasAnyAsync<LicenseUtilization>(u => u.RobotLicenseId == id && u.UtilizeEndTime == null))
        {
            throw new ReferenceDeletionException($"Robot license {id} is in use");
        }

        if (await _database.HasAnyAsync<WorkQueueRobotLicense>(w => w.RobotLicenseId == id))
        {
            throw new ReferenceDeletionException($"Robot license {id} is bound to a work queue");
        }

        await _database.RunInTransactionAsync(async db =>
        {
            // The utilizations, all ended by this point, are loaded together with the licence
            // before it is removed.
            var stored = await db.FindAsync<RobotLicense>(l => l.Id == id, q => q.Include(l => l.Utilizations))
                         ?? throw new ItemNotFoundException($"Robot license {id} not found");
            db.Delete(stored);
            await db.CommitAsync();
        });
    }

    public async Task<Dictionary<long, (bool Result, bool IsExceptiopnThrown, string Name, string Uid)>> BulkDeleteAsync(IEnumerable<int> ids)
    {
        var result = new Dictionary<long, (bool Result, bool IsExceptiopnThrown, string Name, string Uid)>();
        // Distinct makes a repeated id count once, so [5, 5, 7] gives two entries. Each tuple
        // holds whether the licence was deleted, whether DeleteAsync threw, and the name and UID
        // for the report.
        foreach (var id in ids.Distinct())
        {
            var license = await GetByIdAsync(id);
            // A missing or hidden licence is reported as neither deleted nor failed, with an empty
            // name and UID.
            if (license == null)
            {
                result[id] = (false, false, string.Empty, string.Empty);
                continue;
            }

            // Any exception from DeleteAsync, such as the in-use or work-queue refusal, is caught
            // so the remaining ids still run; the licence read above supplies the name for the
            // report.
            try
            {
                await DeleteAsync(id);
                result[id] = (true, false, license.DisplayName, license.LicenseUid);
            }
            catch (Exception)
            {
                result[id] = (false, true, license.DisplayName, license.LicenseUid);
            }
        }

        return result;
    }

    /// <summary>
    /// Counts with the current user, so absent and invisible licences both end in
    /// ItemNotFoundException.
    /// </summary>
    private async Task EnsureVisibleAsync(long id)
    {
        if (!await _database.HasAnyAsync<RobotLicense>(l => l.Id == id, _user))
        {
            throw new ItemNotFoundException($"Robot license {id} not found");
        }
    }
}
