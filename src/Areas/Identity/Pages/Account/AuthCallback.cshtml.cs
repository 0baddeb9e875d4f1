/*
 * Handles the return from an external sign-in method and turns the outcome into a redirect.
 * OnGetAsync runs its checks in a fixed order. A user who already has the application cookie is
 * sent on at once. Next, an error value in the query is mapped to a page. Then the method name is
 * parsed and its strategy is looked up and checked for availability. Only after all that does
 * TryAuthenticateAsync call the authentication manager, passing a context built from the request,
 * and map the result state to a page.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.UserAuthentication.Core;

namespace Master.Areas.Identity.Pages.Account;

public class AuthCallbackModel(
    IAuthenticationManager authenticationManager,
    IAuthenticationMethodManager authenticationMethodManager)
    : PageModel
{
    private readonly IAuthenticationManager _authenticationManager = authenticationManager;
    private readonly IAuthenticationMethodManager _authenticationMethodManager = authenticationMethodManager;

    public async Task<IActionResult> OnGetAsync(string method, string? returnUrl = null, string? error = null)
    {
        // LocalRedirect only accepts local URLs, so an outside returnUrl cannot be used to leave
        // the site.
        if (await CheckIfAuthenticatedAsync())
            return LocalRedirect(returnUrl ?? "/");

        // An error reported in the query takes priority over the method value, which is never
        // parsed in that case.
        if (!string.IsNullOrEmpty(error))
            return await ErrorRedirectionAsync(error);

        // The method text must match an AuthenticationMethod member name; any other value goes to
        // AccessDenied.
        if (!Enum.TryParse(method, out AuthenticationMethod authMethod))
            return RedirectToPage("./AccessDenied");

        var strategy = await _authenticationMethodManager.GetStrategyAsync(authMethod);
        // A method with no strategy and one that reports itself unavailable end the same way.
        if (strategy is null || !await strategy.IsAvailableAsync())
            return RedirectToPage("./AccessDenied");

        return await TryAuthenticateAsync(strategy, returnUrl);
    }

    private async Task<bool> CheckIfAuthenticatedAsync()
    {
        var authResult = await HttpContext.AuthenticateAsync(IdentityConstants.ApplicationScheme);
        return authResult.Succeeded && authResult.Principal?.Identity?.IsAuthenticated == true;
    }

    private async Task<IActionResult> ErrorRedirectionAsync(string error)
    {
        // Known codes map like this: "lockedout" goes to Lockout, while "activesession" and
        // "notfound" go to Login with an error value. Note that "activesession" is forwarded as
        // "activeSession". Any other code goes to AccessDenied.
        return error switch
        {
            "lockedout" => RedirectToPage("./Lockout"),
            "activesession" => RedirectToPage("./Login",  new { error = "activeSession" }),
            "notfound" => RedirectToPage("./Login",  new { error = "notfound" }),
            _ => RedirectToPage("./AccessDenied")
        };
    }

    private async Task<IActionResult> TryAuthenticateAsync(
        IAuthenticationStrategy strategy,
        string? returnUrl = null)
    {
        // The context carries an empty user name and secret. Only the caller's IP address and
        // User-Agent header come from this request.
        var result = await _authenticationManager.TryAuthenticateAsync(
            strategy,
            new AuthenticationContext(
                UserName: string.Empty,
                AuthenticationSecret: string.Empty,
                RememberMe: false,
                IpAddress: IpAddressHelper.Get(Request),
                UserAgent: Request.Headers.UserAgent.ToString()));

        // Authenticated counts only when CurrentUser is set; an Authenticated result with no user
        // falls through to AccessDenied.
        return result.State switch
        {
            AuthenticationState.Authenticated when result.CurrentUser != null =>
                LocalRedirect(returnUrl ?? "/"),
            AuthenticationState.Lockout =>
                RedirectToPage("./Lockout"),
            AuthenticationState.ActiveCheckin =>
                RedirectToPage("./Login",  new { error = "activeSession" }),
            _ =>
                RedirectToPage("./AccessDenied")
        };
    }
}
