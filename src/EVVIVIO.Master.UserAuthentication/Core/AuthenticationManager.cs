using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// Checks the name and secret of the context with a strategy. A locked-out user is refused before
/// the secret is checked; a sign-in attempt that fails as a whole counts once toward the lockout of
/// <see cref="ILockOutManager"/> (its callers try each strategy with the same context, the directory
/// first): a failed directory try is counted by the password try that follows it, when there is one;
/// a success resets the failure count. Users are read fresh on each attempt (the lockout is written
/// in other scopes); the user manager only checks local passwords.
/// </summary>
public sealed class AuthenticationManager(
    UserManager<MasterAppUser> userManager,
    ILockOutManager lockOutManager,
    IUserReadService userReadService,
    IUserWriteService userWriteService,
    IMasterDatabaseFactory databaseFactory,
    LdapProvider ldapProvider,
    PasswordAuthenticationStrategy passwordStrategy) : IAuthenticationManager
{
    private (AuthenticationContext Context, MasterAppUser User)? _directoryFailure;

    public async Task<AuthenticationResult> TryAuthenticateAsync(IAuthenticationStrategy strategy, AuthenticationContext context)
    {
        var directory = strategy switch
        {
            DirectoryAuthenticationStrategy => true,
            PasswordAuthenticationStrategy => false,
            _ => throw new NotSupportedException($"{strategy.GetType().Name} does not check a name and secret."),
        };
        var user = directory ? await FindDirectoryUserAsync(context.Login) : await userReadService.FindByNameAsync(context.Login);
        var directoryFailure = _directoryFailure is { } f && ReferenceEquals(f.Context, context) ? f.User : null;
        if (user == null)
        {
            return directoryFailure == null
                ? new AuthenticationResult { State = AuthenticationState.Failed }
                : await CountFailureAsync(directoryFailure, true, context);
        }

        if (lockOutManager.IsLockedOut(user))
        {
            return new AuthenticationResult { State = AuthenticationState.Lockout };
        }

        var valid = directory
            ? await ldapProvider.CheckCredentialsAsync(context.Login, context.AuthenticationSecret)
            : await userManager.CheckPasswordAsync(user, context.AuthenticationSecret);
        if (!valid)
        {
            if (directory && await passwordStrategy.IsAvailableAsync())
            {
                _directoryFailure = (context, user);
                return new AuthenticationResult { State = AuthenticationState.Failed };
            }

            return await CountFailureAsync(user, directory, context);
        }

        await userWriteService.ResetAccessFailedCountAsync(user.Id);
        return new AuthenticationResult { State = AuthenticationState.Authenticated, CurrentUser = user };
    }

    private async Task<AuthenticationResult> CountFailureAsync(MasterAppUser user, bool directory, AuthenticationContext context)
    {
        var failed = await lockOutManager.HandleFailedLoginAttemptAsync(user, SignInResult.Failed, directory, context);
        return new AuthenticationResult { State = failed.IsLockedOut ? AuthenticationState.Lockout : AuthenticationState.Failed };
    }

    private async Task<MasterAppUser?> FindDirectoryUserAsync(string login)
    {
        var name = login.ToLower();
        var userId = await databaseFactory.QueryAsync<IdentityUserLogin<string>, string?>(q => q
            .Where(l => l.LoginProvider == ActiveDirectoryGroupsSynchronizer.LoginProvider && l.ProviderDisplayName!.ToLower() == name)
            .Select(l => l.UserId).FirstOrDefaultAsync());
        return await userReadService.FindByIdAsync(userId);
    }
}
