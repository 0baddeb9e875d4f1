/*
 * Reads and writes one table settings row per user and list name. Updates find the row by user id
 * and list name and either insert a new row or copy the given values onto the stored one, in one
 * transaction.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The table settings of the current user, one record per list.
/// </summary>
public class TableSettingsService : ITableSettingsService
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    private readonly IMasterUser _user;

    public TableSettingsService(IMasterDatabaseFactory databaseFactory, IMasterUser user)
    {
        _databaseFactory = databaseFactory;
        _user = user;
    }

    public Task<TableSettings?> ListTableSettingsAsync(string listName)
    {
        var userId = _user.Id;
        // If more than one row matches, the one with the latest CreationTime is returned; null
        // when there is none.
        return _databaseFactory.QuerySingleAsync<TableSettings>(q => q
            .Where(s => s.UserId == userId && s.ControllerName == listName)
            .OrderByDescending(s => s.CreationTime)
            .FirstOrDefaultAsync());
    }

    /// <summary>
    /// Replaces the stored settings of the user's list with the given ones.
    /// </summary>
    public Task UpdateTableSettingsAsync(TableSettings settings) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        // UserId is filled from the current user only when the caller left it null.
        settings.UserId ??= _user.Id;
        var stored = await db.FindAsync<TableSettings>(s => s.UserId == settings.UserId && s.ControllerName == settings.ControllerName);
        if (stored == null)
        {
            // The caller's object itself is inserted when the user has no row for this list yet.
            db.Insert(settings);
        }
        else
        {
            // Only these fields are copied; the stored row keeps its id, user and list name.
            stored.CreationTime = settings.CreationTime;
            stored.ColumnSettings = settings.ColumnSettings;
            stored.SuccessPeriod = settings.SuccessPeriod;
            stored.AutoRefreshEnabled = settings.AutoRefreshEnabled;
            stored.AutoRefreshInterval = settings.AutoRefreshInterval;
            stored.ExtendedSettings = settings.ExtendedSettings;
        }

        await db.CommitAsync();
    });

    public Task UpdateTimerStatusAsync(string listName, bool autoRefreshEnabled, IMasterUser user) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        // Uses the user passed in rather than the current user of the service.
        var stored = await db.FindAsync<TableSettings>(s => s.UserId == user.Id && s.ControllerName == listName);
        if (stored == null)
        {
            // A new row carries only the auto-refresh flag and a UTC creation time; its other
            // settings stay unset.
            db.Insert(new TableSettings
            {
                UserId = user.Id, ControllerName = listName, CreationTime = DateTime.UtcNow, AutoRefreshEnabled = autoRefreshEnabled,
            });
        }
        else
        {
            stored.AutoRefreshEnabled = autoRefreshEnabled;
        }

        await db.CommitAsync();
    });

    /// <summary>
    /// Clears the success period of every list of the current user.
    /// </summary>
    public async Task ResetSuccessPeriodAsync()
    {
        var userId = _user.Id;
        // Ids are read first, then each row is loaded and cleared inside one transaction; with no
        // matching rows the commit writes nothing.
        var ids = await _databaseFactory.QueryAsync<TableSettings, List<long>>(q => q
            .Where(s => s.UserId == userId && s.SuccessPeriod != null).Select(s => s.Id).ToListAsync());
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var id in ids)
            {
                (await db.FindAsync<TableSettings>(s => s.Id == id))!.SuccessPeriod = null;
            }

            await db.CommitAsync();
        });
    }
}
