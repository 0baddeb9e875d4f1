using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Records the status changes of user accounts.
/// </summary>
public class AdminHistoryListService : IAdminHistoryListService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public AdminHistoryListService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task AddHistory(MasterAppUser user, string comment, bool isEnabled) => _databaseFactory.RunInTransactionAsync(async db =>
    {
        db.Insert(new UserStatusHistory
        {
            UserId = user.Id, UserName = user.UserName ?? user.Id, ActionTime = DateTime.UtcNow, IsEnabled = isEnabled, Comment = comment,
        });
        await db.CommitAsync();
    });

    public async Task DeleteHistory(string userId)
    {
        var ids = await _databaseFactory.QueryAsync<UserStatusHistory, List<long>>(q => q.Where(h => h.UserId == userId).Select(h => h.Id).ToListAsync());
        await _databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var id in ids)
            {
                db.Delete((await db.FindAsync<UserStatusHistory>(h => h.Id == id))!);
            }

            await db.CommitAsync();
        });
    }
}
