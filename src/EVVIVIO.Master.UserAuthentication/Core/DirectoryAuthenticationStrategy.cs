using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// Sign-in with the directory (LDAP) password of a local user linked to a directory login; on
/// while the directory settings are switched on.
/// </summary>
public sealed class DirectoryAuthenticationStrategy(IActiveDirectorySettingsService settingsService) : IAuthenticationStrategy
{
    public Task<bool> IsAvailableAsync() => settingsService.IsADEnabled();
}
