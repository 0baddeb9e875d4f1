/*
 * Lets an anonymous caller pass an authorization code on to a desktop return URL. Once the SSO
 * service accepts that URL, the code is written into its query and the full address is exposed as
 * CallbackUrl for the page to render.
 */
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using EVVIVIO.Master.UserAuthentication.Core;

namespace Master.Areas.Identity.Pages.Account;

[AllowAnonymous]
public class DesktopCallbackModel(IDesktopSsoService desktopSsoService) : PageModel
{
    private readonly IDesktopSsoService _desktopSsoService = desktopSsoService;

    public string CallbackUrl { get; private set; } = string.Empty;

    public IActionResult OnGet(string code, string returnUrl)
    {
        if (string.IsNullOrEmpty(code))
            return BadRequest("Authorization code is required");

        if (!_desktopSsoService.IsDesktopSsoRedirect(returnUrl))
            return BadRequest("Invalid return URL");

        // new Uri needs an absolute URL; only values accepted by IsDesktopSsoRedirect reach it.
        var uri = new Uri(returnUrl);
        var builder = new UriBuilder(uri);
        var query = HttpUtility.ParseQueryString(builder.Query);
        // Other query parameters are kept, and any existing code parameter is replaced. The values
        // are URL-encoded when the collection is turned back into text.
        query["code"] = code;
        builder.Query = query.ToString();

        CallbackUrl = builder.ToString();
        return Page();
    }
}
