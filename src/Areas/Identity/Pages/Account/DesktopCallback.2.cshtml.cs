/*
 * Lets a desktop sign-in return to its client, anonymously. It takes an authorization code and a
 * return URL that the desktop SSO service must accept, appends the code to that URL's query, and
 * exposes the result as CallbackUrl for the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using EVVIVIO.Master.UserAuthentication.Core;
using System.Web;

namespace Master.Areas.Identity.Pages.Account
{
    [AllowAnonymous]
    public class DesktopCallbackModel : PageModel
    {
        private readonly IDesktopSsoService _desktopSsoService;

        public string CallbackUrl { get; private set; } = string.Empty;

        public DesktopCallbackModel(IDesktopSsoService desktopSsoService)
        {
            _desktopSsoService = desktopSsoService;
        }

        public IActionResult OnGet(string code, string returnUrl)
        {
            if (string.IsNullOrEmpty(code))
            {
                return BadRequest("Authorization code is required");
            }

            // Any returnUrl the service rejects is refused before it is parsed, so new Uri below
            // only sees accepted values.
            if (!_desktopSsoService.IsDesktopSsoRedirect(returnUrl))
            {
                return BadRequest("Invalid return URL");
            }

            // Construct the callback URL with the code
            var uri = new Uri(returnUrl!);
            var builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(builder.Query);
            query["code"] = code;
            builder.Query = query.ToString();

            CallbackUrl = builder.ToString();

            return Page();
        }
    }
}
