using EVVIVIO.Master.Infrastructure.UserAuth;

namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// Sign-in with the local (Identity) password; off when only directory sign-in is allowed.
/// </summary>
public sealed class PasswordAuthenticationStrategy(SecurityConfiguration securityConfiguration) : IAuthenticationStrategy
{
    public Task<bool> IsAvailableAsync() => Task.FromResult(!securityConfiguration.ActiveDirectoryOnly);
}
