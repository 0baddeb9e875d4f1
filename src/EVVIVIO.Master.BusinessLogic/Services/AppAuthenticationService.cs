using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The browser session through ASP.NET Identity's sign-in cookie.
/// </summary>
public class AppAuthenticationService(SignInManager<MasterAppUser> signInManager) : IAppAuthenticationService
{
    public async Task RefreshSignInAsync(string userId)
        => await signInManager.RefreshSignInAsync(await FindUserAsync(userId));

    /// <summary>
    /// Signs out of the Identity cookies (application, external, two-factor). No sign-in scheme of
    /// the product's own is registered, so includeEvvivio has nothing more to sign out of.
    /// </summary>
    public Task SignOutAsync(bool includeEvvivio) => signInManager.SignOutAsync();

    public async Task<ClaimsPrincipal> CreateUserPrincipalAsync(string userId)
        => await signInManager.CreateUserPrincipalAsync(await FindUserAsync(userId));

    private async Task<MasterAppUser> FindUserAsync(string userId)
        => await signInManager.UserManager.FindByIdAsync(userId)
            ?? throw new InvalidOperationException($"User {userId} was not found.");
}
