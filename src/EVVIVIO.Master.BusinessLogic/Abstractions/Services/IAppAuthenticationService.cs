using System.Security.Claims;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Signs the current browser session in and out.
/// </summary>
public interface IAppAuthenticationService
{
    /// <summary>
    /// Signs the user in again so the cookie carries their current claims.
    /// </summary>
    Task RefreshSignInAsync(string userId);

    /// <param name="includeEvvivio">Also sign out of the product's own scheme.</param>
    Task SignOutAsync(bool includeEvvivio);

    Task<ClaimsPrincipal> CreateUserPrincipalAsync(string userId);
}
