/*
 * Keeps one UserSettings row per user, matched by UserId and never by the row Id. Reads are a
 * single query, while AddOrUpdateAsync and RemoveAsync each load the stored row inside a
 * transaction from the database factory before changing it. RemoveAsync commits only when a row
 * was found, so removing settings that were never stored does nothing.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The interface settings of each user (which submenus are shown), one record per user.
/// </summary>
public class UserSettingsService : IUserSettingsService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public UserSettingsService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task<UserSettings?> GetUserSettingsAsync(Guid userId) =>
        _databaseFactory.QuerySingleAsync<UserSettings>(q => q.FirstOrDefaultAsync(s => s.UserId == userId));

    public Task AddOrUpdateAsync(UserSettings userSettings) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var stored = await db.FindAsync<UserSettings>(s => s.UserId == userSettings.UserId);
        if (stored == null)
        {
            // Zeroing Id means an Id carried in by the caller never decides which row is written;
            // only UserId does.
            userSettings.Id = 0;
            db.Insert(userSettings);
        }
        else
        {
            // Only the four submenu flags are copied onto the stored row, so other properties of
            // the passed object are ignored on update.
            stored.ShowAgentSubmenu = userSettings.ShowAgentSubmenu;
            stored.ShowTaskSubmenu = userSettings.ShowTaskSubmenu;
            stored.ShowBpmSubmenu = userSettings.ShowBpmSubmenu;
            stored.ShowRobotLicenseSubmenu = userSettings.ShowRobotLicenseSubmenu;
        }

        await db.CommitAsync();
    });

    public Task RemoveAsync(Guid userId) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        var stored = await db.FindAsync<UserSettings>(s => s.UserId == userId);
        if (stored != null)
        {
            db.Delete(stored);
            await db.CommitAsync();
        }
    });
}
