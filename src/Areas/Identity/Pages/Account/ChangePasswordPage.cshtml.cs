/*
 * Lets a signed-in user change their password. GET fills Input with the user's id and name, read
 * from the NameIdentifier and Name claims of the current principal. POST looks the user up again
 * from the principal and asks the write service to change the password from the old value to the
 * new one. On failure it shows the service's errors on the same page. On success it refreshes the
 * sign-in and redirects to returnUrl, which defaults to the login page.
 */
using Master.Models.IdentityModel.Validations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Resources;
using System.ComponentModel.DataAnnotations;

namespace Master.Areas.Identity.Pages.Account;

[Authorize]
public class ChangePasswordPage(
    IUserWriteService userWriteService,
    IUserReadService userReadService,
    IAppAuthenticationService appAuthService,
    IClaimService claimService) : PageModel
{
    private readonly IUserWriteService _userWriteService = userWriteService;
    private readonly IUserReadService _userReadService  = userReadService;
    private readonly IAppAuthenticationService _appAuthService = appAuthService;
    private readonly IClaimService _claimService = claimService;

    [BindProperty]
    public Master.Models.IdentityModel.ChangePasswordModel Input { get; set; }
    
    public IActionResult OnGet(string returnUrl=null)
    {
        // First throws if either claim is missing from the principal.
        Input = new Master.Models.IdentityModel.ChangePasswordModel
        {
            Id =  User.Claims.First(f => f.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier").Value,
            UserName = User.Claims.First(f => f.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value
        };
        return  Page();
    }

    public async Task<IActionResult> OnPostAsync(string returnUrl = null)
    {
        var identityUser = await _userReadService.GetUserAsync(HttpContext.User);
        if (returnUrl == null)
        {
            // With no returnUrl given, a successful change lands on the login page.
            returnUrl = Url.Content("~/Identity/Account/Login");
        }
        // An invalid model or a principal that matches no user both re-render the form without
        // changing anything.
        if (ModelState.IsValid && identityUser is not null)
        {
            var result = await _userWriteService.ChangePasswordAsync(identityUser!.Id, Input.OldPassword,Input.Password,false);
           
            if (!result.Succeeded)
            {
                // Each error description is added under the empty key, so it shows as a form-level
                // message rather than next to a field.
                foreach (var error in result.Errors.ToArray())
                {
                    ModelState.AddModelError(string.Empty, error.Description);
                }

                return Page();
            }
            
            // The sign-in is refreshed only after a successful change. The redirect that follows
            // still goes through LocalRedirect, which rejects non-local URLs.
            await _appAuthService.RefreshSignInAsync(identityUser!.Id);
            return  LocalRedirect(returnUrl);
        } 
        return Page();
    }
}
