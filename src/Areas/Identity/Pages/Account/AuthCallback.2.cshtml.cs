/*
 * Finishes a sign-in that comes back to the site through a callback URL and turns the outcome into
 * a redirect. A user who already holds a valid application cookie is sent straight on. Otherwise
 * an error query value is mapped to a page. If there is no error, the method name is parsed, its
 * strategy is fetched and checked for availability, and the authentication manager runs that
 * strategy. The manager gets a context filled only with the client IP and User-Agent, and the
 * result state chooses between returnUrl, Lockout, Login and AccessDenied.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Authentication;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.UserAuthentication.Core;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.Common.Helpers;

namespace Master.Areas.Identity.Pages.Account
{
    public class AuthCallbackModel : PageModel
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IAuthenticationMethodManager _authenticationMethodManager;

        public AuthCallbackModel(
            IAuthenticationManager authenticationManager,
            IAuthenticationMethodManager authenticationMethodManager)
        {
            _authenticationManager = authenticationManager;
            _authenticationMethodManager = authenticationMethodManager;
        }

        public async Task<IActionResult> OnGetAsync(string method, string returnUrl = null, string error = null)
        {
            // A valid application-scheme cookie means the user is already signed in, so the
            // callback returns them to returnUrl, or "/" when it is null.
            if (await CheckIfAuthenticatedAsync())
            {
                return LocalRedirect(returnUrl ?? "/");
            }

            if (!string.IsNullOrEmpty(error))
            {
                return await ErrorRedirectionAsync(error);
            }

            // Enum.TryParse is called without ignoreCase, so method must match a member name's
            // exact casing or be a numeric string.
            if (!Enum.TryParse<AuthenticationMethod>(method, out var authMethod))
            {
                return this.RedirectToPage("./AccessDenied");
            }

            var strategy = await _authenticationMethodManager.GetStrategyAsync(authMethod);
            // A null strategy and an unavailable one are treated the same way, and both end on
            // AccessDenied.
            if (strategy == null || !await strategy.IsAvailableAsync())
            {
                return this.RedirectToPage("./AccessDenied");
            }

            return await TryAuthenticateAsync(strategy, returnUrl);
        }

        private async Task<bool> CheckIfAuthenticatedAsync()
        {
            var result = await HttpContext.AuthenticateAsync(IdentityConstants.ApplicationScheme);
            // Both checks must pass, and a null principal or identity counts as not signed in.
            return result.Succeeded && result.Principal?.Identity?.IsAuthenticated == true;
        }

        private async Task<IActionResult> ErrorRedirectionAsync(string error)
        {
            // Only these three codes are recognised, and any other value goes to AccessDenied. For
            // example, error=activesession reaches Login with the query value error=activeSession,
            // with the casing changed.
            return error switch
            {
                "lockedout" => this.RedirectToPage("./Lockout"),
                "activesession" => this.RedirectToPage("./Login", new { error = "activeSession" }),
                "notfound" => this.RedirectToPage("./Login", new { error = "notfound" }),
                _ => this.RedirectToPage("./AccessDenied")
            };
        }

        private async Task<IActionResult> TryAuthenticateAsync(IAuthenticationStrategy strategy, string returnUrl = null)
        {
            // The two strings are left empty and the flag is false. Only the client IP and the
            // User-Agent header come from the request.
            var result = await _authenticationManager.TryAuthenticateAsync(
                strategy,
                new AuthenticationContext(
                    string.Empty,
                    string.Empty,
                    false,
                    IpAddressHelper.Get(Request),
                    Request.Headers.UserAgent.ToString()));

            switch (result.State)
            {
                // Authenticated counts only with a non-null CurrentUser. Otherwise the result
                // falls through to the default branch and AccessDenied.
                case AuthenticationState.Authenticated when result.CurrentUser != null:
                    return LocalRedirect(returnUrl ?? "/");

                case AuthenticationState.Locked:
                    return this.RedirectToPage("./Lockout");

                case AuthenticationState.ActiveSession:
                    return this.RedirectToPage("./Login", new { error = "activeSession" });

                case AuthenticationState.Failed:
                default:
                    return this.RedirectToPage("./AccessDenied");
            }
        }
    }
}
