/*
 * Lets a signed-in user whose claims flag a required password change set a new password. Both
 * handlers first check for a "PasswordChangeRequired" claim with the value "true" and return
 * Forbid when it is absent. OnGet fills Input with the user's id and name from the standard
 * nameidentifier and name claims. OnPostAsync resets the password with a reset token it creates
 * and uses at once, clearing the change-required flag. It then refreshes the sign-in and, when
 * Kerberos is enabled, issues a new cookie for that scheme before redirecting.
 */
using System.Security.Claims;

using Master.Models.IdentityModel;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Areas.Identity.Pages.Account
{
    /// <summary>
    /// Model of set new password page
    /// </summary>
    [Authorize]
    public class SetNewPasswordPage : PageModel
    {
        private readonly IUserWriteService _userWriteService;
        private readonly IUserReadService _userReadService;
        private readonly IAppAuthenticationService _appAuthService;

        private readonly IClaimService _claimService;
        private readonly IActiveDirectorySettingsService _activeDirectorySettingsService;

        public SetNewPasswordPage(IUserWriteService userWriteService, IUserReadService userReadService, IAppAuthenticationService appAuthService, IClaimService claimService, IActiveDirectorySettingsService activeDirectorySettingsService)
        {
            _userWriteService = userWriteService;
            _userReadService = userReadService;
            _appAuthService = appAuthService;
            _claimService = claimService;
            _activeDirectorySettingsService = activeDirectorySettingsService;
        }

        /// <summary>
        /// By default BindProperty binds posted form values to Input only on POST, so OnGet fills
        /// it by hand.
        /// </summary>
        [BindProperty]
        public SetNewPasswordModel Input { get; set; }

        /// <summary>
        /// Triggered by http get call.
        /// </summary>
        /// <param name="returnUrl">Optional return URL </param>
        public IActionResult OnGet(string returnUrl = null)
        {
            // kontrola
            Claim passChange = User.Claims.FirstOrDefault(f => f.Type == "PasswordChangeRequired");
            // ToLower makes the check case-insensitive, so "True" or "TRUE" also pass. A missing
            // claim or any other value is rejected.
            if (passChange is null || passChange.Value.ToLower() != "true")
            {
                return Forbid();
            }

            // First throws if either claim is missing from the principal.
            Input = new SetNewPasswordModel
            {
                Id = User.Claims.First(f => f.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value,
                UserName = User.Claims.First(f => f.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value
            };
            return Page();
        }

        /// <summary>
        /// Triggered by http post call. Use for new password saving.
        /// </summary>
        /// <param name="returnUrl">Optional return URL</param>
        /// <returns></returns>
        public async Task<IActionResult> OnPostAsync(string returnUrl = null)
        {
            // kontrola
            Claim passChange = User.Claims.FirstOrDefault(f => f.Type == "PasswordChangeRequired");
            if (passChange is null || passChange.Value.ToLower() != "true")
            {
                return Forbid();
            }

            var identityUser = await _userReadService.GetUserAsync(HttpContext.User);
            // With no returnUrl, a successful change ends on the login page.
            returnUrl = returnUrl ?? Url.Content("~/Identity/Account/Login");
            // Invalid input or no user found for the current principal redisplays the page with
            // the bound Input and any validation errors.
            if (ModelState.IsValid && identityUser is not null)
            {
                // The token is created and used on the server in one request, so the user never
                // has to give the current password.
                var code = await _userWriteService.GeneratePasswordResetTokenAsync(identityUser.Id);
                var result = await _userWriteService.ResetPasswordAsync(identityUser.Id, code, Input.Password, changePasswordRequired: false);

                if (!result.Succeeded)
                {
                    // Errors go under an empty key as model-level errors, so they show in the
                    // page's validation summary rather than against a field.
                    foreach (var error in result.Errors.ToArray())
                    {
                        ModelState.AddModelError(string.Empty, error.Description);
                    }
                    return Page();
                }
                // Signs the user in again after the reset, so the sign-in reflects the updated
                // account.
                await _appAuthService.RefreshSignInAsync(identityUser.Id);
                // required for AD Auth, regenerate session cookie is required.
                bool kerberosEnabled = await _activeDirectorySettingsService.IsKerberosEnabled();
                if (kerberosEnabled)
                {
                    // Signing out and back in with a principal built for the same user replaces
                    // that scheme's existing session.
                    await HttpContext.SignOutAsync("KerberosAuthentication");
                    var principal = await _appAuthService.CreateUserPrincipalAsync(identityUser.Id);
                    await HttpContext.SignInAsync("KerberosAuthentication", principal);
                }
                // LocalRedirect rejects any returnUrl that is not local.
                return LocalRedirect(returnUrl);
            }
            return Page();
        }
    }
}
