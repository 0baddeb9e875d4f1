using System.Security.Claims;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The claims and external logins stored for users.
/// </summary>
public interface IClaimService
{
    Task<IList<Claim>> GetClaimsAsync(string userId);

    Task<IdentityResult> AddClaimAsync(string userId, Claim claim);

    /// <summary>
    /// Sets the value of the user's claim of the given type, adding the claim when missing.
    /// </summary>
    Task UpdateClaimAsync(string userId, string claimType, string value);

    Task<IList<UserLoginInfo>> GetLoginsAsync(string userId);

    bool GetBoolClaim(IEnumerable<Claim> claims, string claimType);

    bool GetPasswordChangeRequiredClaim(IEnumerable<Claim> claims);

    DateTime? GetLastPasswordChangeDateClaim(IEnumerable<Claim> claims);

    string? GetSessionIdClaim(IEnumerable<Claim> claims);

    Task<string> GetDefaultAdminIdAsync();

    Task<bool> GetDefaultAdminHasActiveDirectoryAccountAsync();
}
