/*
 * Ends the current user's session. A GET reads a culture from the request-culture cookie, builds a
 * login URL that carries it, and hands that URL to the POST handler, which does the actual logout.
 * The POST handler writes an audit record, drops the user's cached entry, signs out, records the
 * logout in the sign-in state store and logs it. It then redirects to the given URL or renders the
 * page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using Microsoft.AspNetCore.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace Master.Areas.Identity.Pages.Account
{
    [Authorize]
    public class LogoutModel : PageModel
    {
        private readonly IAppAuthenticationService _appAuthService;
        private readonly ILogger<LogoutModel> _logger;
        private readonly IAuditService _auditService;
        private readonly IMasterUser _masterUser;
        private readonly IMasterUserCacheService _masterUserCacheService;
        private readonly ISignInStateService _signInStateService;

        public LogoutModel(IAppAuthenticationService appAuthService,
            ILogger<LogoutModel> logger,
            IAuditService auditService,
            IMasterUser masterUser,
            IMasterUserCacheService masterUserCacheService,
            ISignInStateService signInStateService)
        {
            _appAuthService = appAuthService;
            _logger = logger;
            _auditService = auditService;
            _masterUser = masterUser;
            _masterUserCacheService = masterUserCacheService;
            _signInStateService = signInStateService;
        }

        public async Task<IActionResult> OnGet()
        {
            if (HttpContext.Request.Cookies.TryGetValue(CookieRequestCultureProvider.DefaultCookieName, out var cookieValue))
            {
                // The cookie holds pipe-separated parts such as "c=fr-FR|uic=fr-FR". Only the part
                // starting with "c=" is used, giving "fr-FR" here, and a cookie without such a
                // part leaves culture null.
                var culture = cookieValue.Split('|')
                    .Select(part => part.StartsWith("c=") ? part.Substring(2) : null)
                    .FirstOrDefault(c => c != null);

                if (culture != null)
                {
                    var cultureQuery = "?culture=" + culture;
                    var action = await OnPost(Url.Content("~/Identity/Account/Login" + cultureQuery));
                    return action;
                }
            }

            // Reached when the cookie is absent or has no "c=" part, so the login page opens
            // without a culture query.
            var actionForNoCulture = await OnPost("/Identity/Account/Login");
            return actionForNoCulture;
        }

        public async Task<IActionResult> OnPost(string returnUrl = null)
        {
            var message = "User logged out.";
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Logout, "Logout", null, "User logged out.", null, IpAddressHelper.Get(Request));

            // Both steps keyed by the user id are skipped when no id is available, while the
            // sign-out itself still runs.
            if (_masterUser.Id != null)
                _masterUserCacheService.Remove(_masterUser.Id);

            await _appAuthService.SignOutAsync(true);
            if (_masterUser.Id != null)
                await _signInStateService.RegisterLogout(_masterUser.Id);
            _logger.LogInformation(message);
            // LocalRedirect accepts only local URLs and throws otherwise. With no return URL, as
            // on a plain POST, the page itself is rendered.
            if (returnUrl != null)
            {
                return LocalRedirect(returnUrl);
            }
            return Page();
        }
    }
}
