using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The sign-in methods bound to a user account (directory, OpenID, Kerberos, external logins).
/// </summary>
public interface IAuthService
{
    Task<MasterUserOperationResult> AddActiveDirectoryAuthentication(MasterAppUser user, string? activeDirectoryUserSid, string? activeDirectoryUserName);

    Task<MasterUserOperationResult> AddOpenIdAuthentication(MasterAppUser user, string? openIdUserId);

    Task<MasterUserOperationResult> AddKerberosAuthentication(MasterAppUser user, string? kerberosUserId);

    /// <summary>
    /// Whether the user has a sign-in of the named authentication type.
    /// </summary>
    Task<bool> GetUserAuthenticationTypeValueAsync(string authenticationType, MasterAppUser user);

    Task<MasterUserOperationResult> EditUserExternalLogin(MasterAppUser user, string providerName, string providerKey, string displayName);

    Task<bool> IsAuthenticationProviderLoginPresent(MasterAppUser user, string providerName);

    Task<MasterUserOperationResult> RemoveAuthentication(MasterAppUser user, string providerName);
}
