using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Ends the temporary lockout after failed sign-ins: clears the lockout end and the failure count.
/// The lockout manager schedules the unblock job with the user's id, so the value is looked up as
/// an id first, then as a user name (the sign-in name).
/// </summary>
public class UserUnblockService(
    IUserReadService userReadService,
    IUserWriteService userWriteService,
    IAdminHistoryListService adminHistory) : IUserUnblockService
{
    public async Task UnlockUser(string email)
    {
        var user = await userReadService.FindByIdAsync(email) ?? await userReadService.FindByNameAsync(email)
            ?? throw new InvalidOperationException($"User {email} does not exist.");
        if (user.LockoutEnd == null)
        {
            return;
        }

        var result = await userWriteService.SetLockoutEndAsync(user.Id, null);
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(string.Join("; ", result.Errors.Select(e => e.Description)));
        }

        await userWriteService.ResetAccessFailedCountAsync(user.Id);
        await adminHistory.AddHistory(user, "Unlocked after the lockout time", true);
    }
}
