using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// The sign-in strategies of the program: the directory and the local password, tried in that
/// order, for API and screen requests alike. No external provider (remote or enhanced sign-in) is
/// set up, so those methods have no strategy and their callbacks answer AccessDenied.
/// </summary>
public sealed class AuthenticationMethodManager(
    DirectoryAuthenticationStrategy directoryStrategy,
    PasswordAuthenticationStrategy passwordStrategy) : IAuthenticationMethodManager
{
    public Task<IAuthenticationStrategy?> GetStrategyAsync(AuthenticationMethod method) => Task.FromResult<IAuthenticationStrategy?>(null);

    public async Task<IEnumerable<IAuthenticationStrategy>> GetActiveStrategiesAsync(bool isApiRequest)
    {
        var active = new List<IAuthenticationStrategy>();
        foreach (IAuthenticationStrategy strategy in new IAuthenticationStrategy[] { directoryStrategy, passwordStrategy })
        {
            if (await strategy.IsAvailableAsync())
            {
                active.Add(strategy);
            }
        }

        return active;
    }
}
