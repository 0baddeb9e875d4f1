/*
 * Lets a signed-in user whose claims mark a pending password change set a new password without
 * giving the old one. Both handlers first require a "PasswordChangeRequired" claim whose value is
 * "true" in any letter case, and return Forbid otherwise. GET fills the form with the user's id
 * and name from the claims. POST resets the password through a freshly generated reset token,
 * refreshes the sign-in, reissues the Kerberos sign-in when Kerberos is enabled, and redirects.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Threading.Tasks;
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
    [Authorize]
    public class SetNewPasswordPage : PageModel
    {
        private readonly IUserWriteService _userWriteService;
        private readonly IUserReadService _userReadService;
        private readonly IAppAuthenticationService _appAuthService;

        private readonly IClaimService _claimService;
        private readonly IActiveDirectorySettingsService _activeDirectorySettingsService;


        public SetNewPasswordPage(
            IUserWriteService userWriteService,
            IUserReadService userReadService,
            IAppAuthenticationService appAuthService,
            IClaimService claimService,
            IActiveDirectorySettingsService activeDirectorySettingsService
        )
        {
            _userWriteService = userWriteService;
            _userReadService = userReadService;
            _appAuthService = appAuthService;
            _claimService = claimService;
            _activeDirectorySettingsService = activeDirectorySettingsService;
        }

        [BindProperty]
        public SetNewPasswordModel Input { get; set; }

        public IActionResult OnGet(string returnUrl = null)
        {
            var policyClaim = User.Claims.FirstOrDefault(f => f.Type == "PasswordChangeRequired");

            if (policyClaim == null || policyClaim.Value.ToLower() != "true")
                return Forbid();
            // First throws when the NameIdentifier or Name claim is missing, so both must be
            // present on the principal.
            Input = new SetNewPasswordModel { Id = User.Claims.First(f => f.Type == ClaimTypes.NameIdentifier).Value, UserName = User.Claims.First(f => f.Type == ClaimTypes.Name).Value };

            return Page();
        }



        public async Task<IActionResult> OnPostAsync(string returnUrl = null)
        {
            var policyClaim = User.Claims.FirstOrDefault(f => f.Type == "PasswordChangeRequired");

            if (policyClaim == null || policyClaim.Value.ToLower() != "true")
                return Forbid();

            var identityUser = await _userReadService.GetUserAsync(HttpContext.User);

            // Without a return URL the user is sent to the login page after a successful change.
            returnUrl = returnUrl ?? Url.Content("~/Identity/Account/Login");
            if (ModelState.IsValid && identityUser != null)
            {
                // Generating a reset token and using it at once lets the password be replaced
                // without the current one.
                var token = await _userWriteService.GeneratePasswordResetTokenAsync(identityUser.Id);
                var resetPassword = await _userWriteService.ResetPasswordAsync(identityUser.Id, token, Input.Password, false);
                if (!resetPassword.Succeeded)
                {
                    // Each identity error, such as a failed password rule, is added as a
                    // model-level message and the form is shown again.
                    foreach (var error in resetPassword.Errors.ToArray())
                    {
                        ModelState.AddModelError(string.Empty, error.Description);
                    }
                    return Page();
                }
                // Refreshing the sign-in rebuilds the cookie from the updated user. When Kerberos
                // is on, that scheme's sign-in is also replaced with a newly created principal.
                await _appAuthService.RefreshSignInAsync(identityUser.Id);

                var kerberos = await _activeDirectorySettingsService.IsKerberosEnabled();
                if (kerberos)
                {
                    await HttpContext.SignOutAsync("KerberosAuthentication");
                    var principal = await _appAuthService.CreateUserPrincipalAsync(identityUser.Id);
                    await HttpContext.SignInAsync("KerberosAuthentication", principal);

                }
                return LocalRedirect(returnUrl);
            }

            // Reached when validation fails or no user matches the current principal, and the form
            // is shown again with any errors.
            return Page();
        }

    }
}
