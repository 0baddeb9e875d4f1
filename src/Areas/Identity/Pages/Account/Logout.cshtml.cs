/*
 * Signs the current user out, writes an audit record and clears the user's cached data and sign-in
 * state, then sends the browser to the login page. OnGet only picks the login URL, keeping the
 * culture from the request culture cookie when it has one, and passes it to OnPost, which does the
 * actual work. OnPost writes the audit record before signing out, so it still has the departing
 * user's name. It clears the cache before sign-out and registers the logout after it, both only
 * when the user has an id.
 */
using System.Linq;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Areas.Identity.Pages.Account
{
    /// <summary>
    /// Model for log out page
    /// </summary>
    [Authorize]
    public class LogoutModel : PageModel
    {
        private readonly IAppAuthenticationService _appAuthService;
        private readonly Microsoft.Extensions.Logging.ILogger<LogoutModel> _logger;
        private readonly IAuditService _auditService;
        private readonly IMasterUser _masterUser;
        private readonly IMasterUserCacheService _masterUserCacheService;
        private readonly ISignInStateService _signInStateService;

        /// <summary>
        /// Public constructor of <see cref="LogoutModel"/>
        /// </summary>
        public LogoutModel(IAppAuthenticationService appAuthService, Microsoft.Extensions.Logging.ILogger<LogoutModel> logger, IAuditService auditService, IMasterUser masterUser, IMasterUserCacheService masterUserCacheService, ISignInStateService signInStateService)
        {
            _appAuthService = appAuthService;
            _logger = logger;
            _auditService = auditService;
            _masterUser = masterUser;
            _masterUserCacheService = masterUserCacheService;
            _signInStateService = signInStateService;
        }

        /// <summary>
        /// Triggered by http get call.
        /// </summary>
        public async Task<IActionResult> OnGet()
        {
            // The culture cookie's value has the form "c=cs-CZ|uic=cs-CZ". It splits into
            // "c=cs-CZ" and "uic=cs-CZ", which map to "cs-CZ" and null, so the culture is "cs-CZ".
            if (HttpContext.Request.Cookies.TryGetValue(CookieRequestCultureProvider.DefaultCookieName, out var cookie))
            {
                var culture = cookie.Split('|')
                    .AsEnumerable()
                    .Select(x => {
                        if (x.StartsWith("c="))
                            return x.Substring(2);
                        return null;
                    })
                    .Where(c => c != null)
                    .FirstOrDefault();

                // A cookie with no "c=" segment, like a missing cookie, falls back to the plain
                // login URL.
                if (culture != null)
                {
                    // Url.Content turns "~" into the app's base path, so the redirect stays local.
                    string returnUrl = Url.Content($"~/Identity/Account/Login?culture={culture}");
                    return await this.OnPost(returnUrl);
                }
                else
                {
                    return await this.OnPost("/Identity/Account/Login");
                }
            }
            else
            {
                return await this.OnPost("/Identity/Account/Login");
            }
        }

        /// <summary>
        /// Triggered by http post call. Use to sign out user.
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        public async Task<IActionResult> OnPost(string returnUrl = null)
        {
            var message = $"User logged out.";
            // Runs while the user is still authenticated, so User.Identity.Name is the name of the
            // user who is logging out.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Logout, "Logout", null, message, null, IpAddressHelper.Get(Request));
            // The cache entry is keyed by the user id; with no id there is nothing to remove.
            if (_masterUser.Id != null)
            {
                _masterUserCacheService.Remove(_masterUser.Id);
            }
            await _appAuthService.SignOutAsync(true);
            if (_masterUser.Id != null)
            {
                // Records the logout for this id after the authentication sign-out has finished.
                await _signInStateService.RegisterLogout(_masterUser.Id);
            }
            _logger.LogInformation(message);
            // OnGet always supplies a URL, so the page itself is rendered only for a POST without
            // returnUrl.
            if (returnUrl != null)
            {
                // LocalRedirect throws for a URL that is not local.
                return LocalRedirect(returnUrl);
            }
            else
            {
                return Page();
            }
        }
    }
}
