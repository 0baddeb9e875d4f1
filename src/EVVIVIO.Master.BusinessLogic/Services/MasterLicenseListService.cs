/*
 * Keeps at most one licence row. GetLicenseAsync reads the row with the highest id. CreateAsync
 * and DeleteAsync both go through ReplaceAsync, which removes every stored row and, unless given
 * null, inserts the new file, all within one transaction.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Stores the one licence file of the server; a new one replaces the stored one. Whether it is
/// valid is the licence manager's judgement, made by the callers.
/// </summary>
public class MasterLicenseListService(IMasterDatabaseFactory databaseFactory) : IMasterLicenseListService
{
    public async Task<MasterLicenseModel?> GetLicenseAsync()
    {
        // Ordering by id descending picks the newest row should several rows exist.
        var license = await databaseFactory.QuerySingleAsync<MasterLicense>(q => q.OrderByDescending(l => l.Id).FirstOrDefaultAsync());
        return license == null ? null : new MasterLicenseModel { LicFile = license.LicFile };
    }

    public Task CreateAsync(MasterLicenseModel model) => ReplaceAsync(model.LicFile);

    public Task DeleteAsync() => ReplaceAsync(null);

    private async Task ReplaceAsync(string? licFile)
    {
        // The ids are read before the transaction starts. Each one is looked up again inside it,
        // so a row that has already gone is skipped rather than failing the delete.
        var ids = await databaseFactory.QueryAsync<MasterLicense, List<long>>(q => q.Select(l => l.Id).ToListAsync());
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var id in ids)
            {
                if (await db.FindAsync<MasterLicense>(l => l.Id == id) is { } stored)
                {
                    db.Delete(stored);
                }
            }

            // A null file is how DeleteAsync asks for the rows to be removed with nothing put
            // back.
            if (licFile != null)
            {
                db.Insert(new MasterLicense { LicFile = licFile });
            }

            await db.CommitAsync();
        });
    }
}
