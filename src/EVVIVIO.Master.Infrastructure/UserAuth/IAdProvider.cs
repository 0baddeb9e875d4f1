namespace EVVIVIO.Master.Infrastructure.UserAuth;

/// <summary>
/// A directory (Active Directory or LDAP) to look groups up in.
/// </summary>
public interface IAdProvider
{
    /// <summary>
    /// Names of the directory groups matching the filter (all when null).
    /// </summary>
    Task<List<string>> GetAdGroupsAsync(string? filter);
}
