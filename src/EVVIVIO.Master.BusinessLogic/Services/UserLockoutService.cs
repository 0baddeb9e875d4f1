using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Locks (Identity lockout flag off) the users whose last recorded activity is older than
/// InactiveDays. A user's activity is the newest audit line written under the user's name (login
/// attempts of the sign-in component excepted), else the newest time the account was enabled; a user
/// with neither has no known activity and is left alone.
/// </summary>
public class UserLockoutService(
    IMasterDatabaseFactory databaseFactory,
    IUserReadService userReadService,
    IUserWriteService userWriteService,
    IAdminHistoryListService adminHistory,
    SecurityConfiguration securityConfiguration,
    IDateTimeProvider dateTimeProvider) : IUserLockoutService
{
    public async Task LockUsersAsync()
    {
        if (securityConfiguration.InactiveDays <= 0)
        {
            return;
        }

        var limit = dateTimeProvider.Now.AddDays(-securityConfiguration.InactiveDays);
        var attemptSection = nameof(Sections.LoginComponent);
        var lastActions = await databaseFactory.QueryAsync<AuditLogLine, Dictionary<string, DateTime>>(q => q
            .Where(l => l.User != null && l.Section != attemptSection)
            .GroupBy(l => l.User!)
            .Select(g => new { g.Key, Last = g.Max(l => l.ActionTime) })
            .ToDictionaryAsync(x => x.Key, x => x.Last));
        var lastEnabled = await databaseFactory.QueryAsync<UserStatusHistory, Dictionary<string, DateTime>>(q => q
            .Where(h => h.IsEnabled)
            .GroupBy(h => h.UserId)
            .Select(g => new { g.Key, Last = g.Max(h => h.ActionTime) })
            .ToDictionaryAsync(x => x.Key, x => x.Last));

        foreach (var user in await userReadService.GetAllAsync())
        {
            if (!user.LockoutEnabled)
            {
                continue;
            }

            DateTime? lastActivity = user.UserName != null && lastActions.TryGetValue(user.UserName, out var action) ? action : null;
            if (lastEnabled.TryGetValue(user.Id, out var enabled) && (lastActivity == null || enabled > lastActivity))
            {
                lastActivity = enabled;
            }

            if (lastActivity == null || lastActivity >= limit)
            {
                continue;
            }

            var result = await userWriteService.SetLockoutEnabledAsync(user.Id, false);
            if (result.Succeeded)
            {
                await adminHistory.AddHistory(user, $"Locked after {securityConfiguration.InactiveDays} days of inactivity", false);
            }
        }
    }
}
