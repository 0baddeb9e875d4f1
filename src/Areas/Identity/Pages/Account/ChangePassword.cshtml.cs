/*
 * Lets a signed-in user change their password. GET prefills the bound input with the user's id and
 * name, taken from the current principal's claims. POST resolves the user again from the
 * principal, so the posted Id plays no part in choosing whose password changes. It then asks the
 * write service to replace the old password with the new one. Failures are shown as page-level
 * model errors. On success, the user's sign-in is refreshed and they are redirected.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using System.Security.Claims;

namespace Master.Areas.Identity.Pages.Account
{
    [Authorize]
    public class ChangePasswordPage : PageModel
    {
        private readonly IUserWriteService _userWriteService;
        private readonly IUserReadService _userReadService;
        private readonly IAppAuthenticationService _appAuthService;
        private readonly IClaimService _claimService;

        public ChangePasswordPage(IUserWriteService userWriteService,
            IUserReadService userReadService,
            IAppAuthenticationService appAuthService,
            IClaimService claimService)
        {
            _userWriteService = userWriteService;
            _userReadService = userReadService;
            _appAuthService = appAuthService;
            _claimService = claimService;
        }

        [BindProperty]
        public Models.IdentityModel.ChangePasswordModel Input { get; set; }

        public IActionResult OnGet(string returnUrl = null)
        {
            // Requires both NameIdentifier and Name claims, because First throws when no claim
            // matches.
            this.Input = new Models.IdentityModel.ChangePasswordModel()
            {
                Id = this.HttpContext.User.Claims.First((Claim f) => f.Type.Equals(ClaimTypes.NameIdentifier)).Value,
                UserName = this.HttpContext.User.Claims.First((Claim f) => f.Type.Equals(ClaimTypes.Name)).Value
            };
            return this.Page();
        }

        public async Task<IActionResult> OnPostAsync(string returnUrl = null)
        {
            var identityUser = await _userReadService.GetUserAsync(this.HttpContext.User);

            // With no returnUrl, success lands on the Identity login page.
            returnUrl ??= Url.Content("~/Identity/Account/Login");

            // An invalid model or an unresolved user redisplays the page without attempting the
            // change.
            if (this.ModelState.IsValid && identityUser != null)
            {
                IdentityResult result = await _userWriteService.ChangePasswordAsync(
                    identityUser.Id, Input.OldPassword, Input.Password, false);

                if (!result.Succeeded)
                {
                    // Each IdentityError is added under the empty key, so it shows in the page's
                    // summary rather than beside a field.
                    foreach (IdentityError error in result.Errors.ToArray())
                    {
                        this.ModelState.AddModelError(string.Empty, error.Description);
                    }
                    return this.Page();
                }

                // Refresh runs only after a successful change and before the redirect.
                await _appAuthService.RefreshSignInAsync(identityUser.Id);

                return LocalRedirect(returnUrl);
            }

            return this.Page();
        }
    }
}
