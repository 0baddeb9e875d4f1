using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Microsoft.Extensions.Caching.Memory;

namespace EVVIVIO.Master.Infrastructure.UserAuth;

/// <summary>
/// The Active Directory lookups. The Windows-only directory access is not used: an Active
/// Directory answers LDAP, so users and groups are looked up as <see cref="LdapProvider"/> does,
/// over the connection of the directory settings.
/// </summary>
public class ActiveDirectoryProvider : LdapProvider
{
    public ActiveDirectoryProvider(IActiveDirectorySettingsService settingsService, IMemoryCache cache)
        : base(settingsService, cache)
    {
    }
}
