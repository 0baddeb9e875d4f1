/*
 * Redirects requests by sign-in state before the rest of the pipeline runs. A signed-in user
 * asking for the login page goes to the root unless returnUrl is a desktop SSO redirect. When
 * ActiveDirectoryOnly is set, the user named admin is sent to the default admin's edit page while
 * that admin has no Active Directory account. An anonymous request for the root goes to the login
 * page, and every other request passes on unchanged.
 */
using Microsoft.AspNetCore.Http.Extensions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using EVVIVIO.Master.UserAuthentication.Core;

namespace Master.Middlewares;

public class AuthRoutingMiddleware
{
    private readonly RequestDelegate _next;

    private readonly SecurityConfiguration _securityConfiguration;
    private readonly RedirectPaths _redirectPaths;
    private readonly IDesktopSsoService _desktopSsoService;

    public AuthRoutingMiddleware(RequestDelegate next, SecurityConfiguration securityConfiguration, RedirectPaths redirectPaths, IDesktopSsoService desktopSsoService)
    {
        _next = next;
        _securityConfiguration = securityConfiguration;
        _redirectPaths = redirectPaths;
        _desktopSsoService = desktopSsoService;
    }

    public async Task InvokeAsync(HttpContext context, IClaimService claimService)
    {
        if (context.User.IsApplicationAuthenticated())
        {
            if (context.Request.Path == "/Identity/Account/Login" && !IsDesktopSsoRequest(context))
            {
                context.Response.Redirect("/");
                return;
            }

            // Both conditions must hold, and because && stops at the first false, the service call
            // runs only after the path and name checks pass.
            if (_securityConfiguration.ActiveDirectoryOnly
                && await CheckDefaultAdminRedirectionNeededAsync(context, claimService))
            {
                var defaultAdminId = await claimService.GetDefaultAdminIdAsync();
                context.Response.Redirect($"{_redirectPaths.ADMIN_EDIT_PATH}/{defaultAdminId}");
                return;
            }
        }
        else if (context.Request.Path == "/")
        {
            context.Response.Redirect("/Identity/Account/Login");
            return;
        }

        await _next(context).ConfigureAwait(true);
    }

    /// <summary>
    /// The excluded paths keep the redirect from firing on its own target page and its subpaths, on
    /// the AD users path and on logout.
    /// </summary>
    private async Task<bool> CheckDefaultAdminRedirectionNeededAsync(HttpContext context, IClaimService claimService)
        => !context.Request.Path.StartsWithSegments($"{_redirectPaths.ADMIN_EDIT_PATH}")
            && context.Request.Path != $"{_redirectPaths.ADMIN_GET_AD_USERS}"
            && context.Request.Path != "/Identity/Account/Logout"
            && context.User.Identity.Name == "admin"
            && !await claimService.GetDefaultAdminHasActiveDirectoryAccountAsync();

    private bool IsDesktopSsoRequest(HttpContext context)
    {
        // A missing returnUrl becomes an empty string here.
        return context.User.IsApplicationAuthenticated() && _desktopSsoService.IsDesktopSsoRedirect(context.Request.Query["returnUrl"].ToString());
    }
}
