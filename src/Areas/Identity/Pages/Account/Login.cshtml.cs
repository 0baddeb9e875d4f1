using System.ComponentModel.DataAnnotations;
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Caching.Distributed;
using System.Security.Cryptography;
using EVVIVIO.Master.BusinessLogic.Auth;
using EVVIVIO.Master.UserAuthentication.Core;

namespace Master.Areas.Identity.Pages.Account;

/// <summary>
/// Signs a user in with a password checked by the active authentication strategies (directory,
/// local), as the token API does. Failed passwords count toward the lockout of
/// <see cref="ILockOutManager"/>; a locked-out user is sent to the Lockout page whatever the password.
/// </summary>
[AllowAnonymous]
public class LoginModel(
    SignInManager<MasterAppUser> signInManager,
    IAuthenticationMethodManager authenticationMethodManager,
    IAuthenticationManager authenticationManager,
    IClaimService claimService,
    ISignInStateService signInStateService,
    IAuditService auditService,
    IAuthenticationSchemeProvider schemeProvider,
    IDesktopSsoService desktopSsoService,
    IDistributedCache cache) : PageModel
{
    /// <summary>
    /// How long the one-time code handed to the desktop client stays valid.
    /// </summary>
    private static readonly TimeSpan DesktopCodeLifetime = TimeSpan.FromMinutes(5);

    public const string InvalidLoginMessage = "Invalid login or password.";

    [BindProperty]
    public InputModel Input { get; set; } = new();

    public string? ReturnUrl { get; set; }

    public string? Version { get; } = typeof(LoginModel).Assembly.GetName().Version?.ToString();

    /// <summary>
    /// Local sign-in needs the Identity cookie scheme.
    /// </summary>
    public bool HasCredentialStrategies { get; private set; }

    public bool IsOpenIDAvailable { get; private set; }

    public class InputModel
    {
        [Required]
        public string Email { get; set; }

        [Required]
        [DataType(System.ComponentModel.DataAnnotations.DataType.Password)]
        public string Password { get; set; }
    }

    public async Task<IActionResult> OnGetAsync(string? returnUrl = null, string? method = null, string? error = null)
    {
        ReturnUrl = returnUrl;
        if (User.Identity?.IsAuthenticated == true && desktopSsoService.IsDesktopSsoRedirect(returnUrl))
        {
            return await DesktopCallbackAsync(signInManager.UserManager.GetUserId(User)!, returnUrl!);
        }

        if (method == "OAuth")
        {
            return Challenge(new AuthenticationProperties { RedirectUri = Url.Content(returnUrl ?? "~/") }, "oauth");
        }

        if (error == "activeSession")
        {
            ModelState.AddModelError(string.Empty, "The user already has an active session.");
        }
        else if (error == "notfound")
        {
            ModelState.AddModelError(string.Empty, "The user was not found.");
        }

        await PreparePageAsync();
        return Page();
    }

    public async Task<IActionResult> OnPostAsync(string? returnUrl = null)
    {
        ReturnUrl = returnUrl;
        if (!ModelState.IsValid)
        {
            await PreparePageAsync();
            return Page();
        }

        var context = new AuthenticationContext(Input.Email, Input.Password, false, IpAddressHelper.Get(Request),
            Request.Headers.UserAgent.ToString());
        MasterAppUser? user = null;
        foreach (var strategy in await authenticationMethodManager.GetActiveStrategiesAsync(false))
        {
            var result = await authenticationManager.TryAuthenticateAsync(strategy, context);
            if (result.State == AuthenticationState.Lockout)
            {
                return RedirectToPage("./Lockout");
            }

            if (result.State == AuthenticationState.Authenticated)
            {
                user = result.CurrentUser;
                break;
            }
        }

        if (user == null)
        {
            return await FailAsync();
        }

        // The new session id goes into the stored claims before the cookie is made, so the cookie
        // carries it and older sessions of the user no longer match it.
        await claimService.UpdateClaimAsync(user.Id, ClaimService.SessionIdClaimType, Guid.NewGuid().ToString("N"));
        await signInManager.SignInAsync(user, isPersistent: false);
        await signInStateService.RegisterLogin(user.Id);
        await auditService.AddAuditRecord(user.UserName, LoggableAction.Login, "Login", null, "User logged in.", null,
            IpAddressHelper.Get(Request));

        return desktopSsoService.IsDesktopSsoRedirect(returnUrl)
            ? await DesktopCallbackAsync(user.Id.ToString(), returnUrl!)
            : LocalRedirect(returnUrl ?? "~/");
    }

    /// <summary>
    /// Hands the sign-in over to the desktop client: a one-time code (exchanged for tokens at
    /// api/v2/auth/token) goes to the client's return address through the DesktopCallback page.
    /// </summary>
    private async Task<IActionResult> DesktopCallbackAsync(string userId, string returnUrl)
    {
        var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        await cache.SetStringAsync(TokenService.AuthorizationCodeKeyPrefix + code, userId,
            new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = DesktopCodeLifetime });
        return RedirectToPage("./DesktopCallback", new { code, returnUrl });
    }

    private async Task<IActionResult> FailAsync()
    {
        ModelState.AddModelError(string.Empty, InvalidLoginMessage);
        await PreparePageAsync();
        return Page();
    }

    private async Task PreparePageAsync()
    {
        HasCredentialStrategies = await schemeProvider.GetSchemeAsync(IdentityConstants.ApplicationScheme) != null;
        IsOpenIDAvailable = await schemeProvider.GetSchemeAsync("oauth") != null;
        ViewData["CurrentLanguage"] = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
