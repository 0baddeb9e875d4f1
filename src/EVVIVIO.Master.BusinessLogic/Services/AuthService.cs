using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The outside sign-ins bound to a user: an Identity login of the provider ("Active Directory" keyed
/// by the directory SID, "OpenID", "Kerberos") and the claim that switches it on.
/// </summary>
public class AuthService : IAuthService
{
    public const string ActiveDirectoryProvider = "Active Directory";
    public const string OpenIdProvider = "OpenID";
    public const string KerberosProvider = "Kerberos";

    private static readonly Dictionary<string, string> ClaimTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [ActiveDirectoryProvider] = "ActiveDirectoryAuthentication",
        [OpenIdProvider] = "OpenIDAuthentication",
        [KerberosProvider] = "Kerberos",
    };

    private readonly UserManager<MasterAppUser> _userManager;

    public AuthService(UserManager<MasterAppUser> userManager)
    {
        _userManager = userManager;
    }

    public Task<MasterUserOperationResult> AddActiveDirectoryAuthentication(MasterAppUser user, string? activeDirectoryUserSid, string? activeDirectoryUserName) =>
        EditUserExternalLogin(user, ActiveDirectoryProvider, activeDirectoryUserSid!, activeDirectoryUserName ?? activeDirectoryUserSid!);

    public Task<MasterUserOperationResult> AddOpenIdAuthentication(MasterAppUser user, string? openIdUserId) =>
        EditUserExternalLogin(user, OpenIdProvider, openIdUserId!, openIdUserId!);

    public Task<MasterUserOperationResult> AddKerberosAuthentication(MasterAppUser user, string? kerberosUserId) =>
        EditUserExternalLogin(user, KerberosProvider, kerberosUserId!, kerberosUserId!);

    public Task<bool> GetUserAuthenticationTypeValueAsync(string authenticationType, MasterAppUser user) =>
        IsAuthenticationProviderLoginPresent(user, authenticationType);

    /// <summary>
    /// Binds the user to the provider's key (replacing an older key of that provider) and switches
    /// the provider's sign-in on. A key bound to another user is refused by Identity.
    /// </summary>
    public async Task<MasterUserOperationResult> EditUserExternalLogin(MasterAppUser user, string providerName, string providerKey, string displayName)
    {
        if (string.IsNullOrWhiteSpace(providerKey))
        {
            return Failed("ExternalLoginKeyRequired", $"The {providerName} account of the user is not given.");
        }

        // The callers' user comes from other scopes: the one of this scope is updated (the user validator loads it here).
        user = await _userManager.FindByIdAsync(user.Id) ?? user;
        var logins = (await _userManager.GetLoginsAsync(user)).Where(l => l.LoginProvider == providerName).ToList();
        if (!logins.Any(l => l.ProviderKey == providerKey))
        {
            foreach (var login in logins)
            {
                var removed = await _userManager.RemoveLoginAsync(user, login.LoginProvider, login.ProviderKey);
                if (!removed.Succeeded)
                {
                    return new MasterUserOperationResult.Failed(removed);
                }
            }

            var added = await _userManager.AddLoginAsync(user, new UserLoginInfo(providerName, providerKey, displayName));
            if (!added.Succeeded)
            {
                return new MasterUserOperationResult.Failed(added);
            }
        }

        var claimed = await SetClaimAsync(user, providerName, true);
        return claimed.Succeeded ? new MasterUserOperationResult.Succeed(user) : new MasterUserOperationResult.Failed(claimed);
    }

    public async Task<bool> IsAuthenticationProviderLoginPresent(MasterAppUser user, string providerName) =>
        (await _userManager.GetLoginsAsync(user)).Any(l => string.Equals(l.LoginProvider, providerName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unbinds every key of the provider and switches its sign-in off.
    /// </summary>
    public async Task<MasterUserOperationResult> RemoveAuthentication(MasterAppUser user, string providerName)
    {
        user = await _userManager.FindByIdAsync(user.Id) ?? user;
        foreach (var login in (await _userManager.GetLoginsAsync(user)).Where(l => l.LoginProvider == providerName))
        {
            var removed = await _userManager.RemoveLoginAsync(user, login.LoginProvider, login.ProviderKey);
            if (!removed.Succeeded)
            {
                return new MasterUserOperationResult.Failed(removed);
            }
        }

        var claimed = await SetClaimAsync(user, providerName, false);
        return claimed.Succeeded ? new MasterUserOperationResult.Succeed(user) : new MasterUserOperationResult.Failed(claimed);
    }

    /// <summary>
    /// One claim of the provider with the value; none when switched off.
    /// </summary>
    private async Task<IdentityResult> SetClaimAsync(MasterAppUser user, string providerName, bool enabled)
    {
        if (!ClaimTypes.TryGetValue(providerName, out var claimType))
        {
            return IdentityResult.Success;
        }

        var existing = (await _userManager.GetClaimsAsync(user)).Where(c => c.Type == claimType).ToList();
        if (existing.Count > 0)
        {
            var removed = await _userManager.RemoveClaimsAsync(user, existing);
            if (!removed.Succeeded)
            {
                return removed;
            }
        }

        return enabled ? await _userManager.AddClaimAsync(user, new Claim(claimType, bool.TrueString)) : IdentityResult.Success;
    }

    private static MasterUserOperationResult Failed(string code, string description) =>
        new MasterUserOperationResult.Failed(IdentityResult.Failed(new IdentityError { Code = code, Description = description }));
}
