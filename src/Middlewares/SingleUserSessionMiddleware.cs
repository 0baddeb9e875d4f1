/*
 * Enforces one active browser session per user and records when the user was last active. It
 * applies only when SessionActivityTimeoutMinutes is above zero, and only to
 * application-authenticated requests that are neither AJAX nor API or hub calls. The session ID
 * stored in the user's claims is compared with the request's session claim. A mismatch signs the
 * user out and redirects to AccessDenied without calling the next middleware. Otherwise the
 * LastActivityDate claim is refreshed at most once per UserActivityGranularity.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using System;
using System.Linq;
using System.Threading.Tasks;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Extensions;
using System.Security.Claims;

namespace Master.Middlewares;

public class SingleUserSessionMiddleware
{
    private readonly RequestDelegate _next;
    /// <summary>
    /// Minimum gap between LastActivityDate writes, which keeps a claim update off every single
    /// request.
    /// </summary>
    public static readonly TimeSpan UserActivityGranularity = TimeSpan.FromSeconds(30);
    private readonly bool _isEnabled;

    public SingleUserSessionMiddleware(RequestDelegate next, SecurityConfiguration securityConfiguration)
    {
        _next = next;

        // A timeout of zero or less turns the whole check off for the life of this middleware
        // instance.
        _isEnabled = securityConfiguration.SessionActivityTimeoutMinutes > 0;
    }

    public async Task Invoke(HttpContext httpContext,
        IUserReadService userReadService, IAppAuthenticationService appAuthService, IClaimService claimService)
    {
        if (_isEnabled && !httpContext.Request.IsAjaxRequest() && !httpContext.IsApiOrHubContext() && httpContext.User.IsApplicationAuthenticated())
        {
            var user = await userReadService.FindByNameAsync(httpContext.User.Identity.Name);
            if (user != null)
            {
                var userClaims = await claimService.GetClaimsAsync(user.Id);

                // A missing LastSessionId claim skips the session comparison, so a user with no
                // recorded session is never signed out here.
                var lastSessionId = userClaims.FirstOrDefault(c => c.Type == "LastSessionId")?.Value;
                var currentSessionId = claimService.GetSessionIdClaim(httpContext.User.Claims);

                if (lastSessionId != null && lastSessionId != currentSessionId)
                {
                    await appAuthService.SignOutAsync(includeEvvivio: false);
                    httpContext.Response.Redirect("/Identity/Account/AccessDenied");
                    return;
                }

                var lastActiveClaim = userClaims.FirstOrDefault(c => c.Type == "LastActivityDate");
                // With no claim, MinValue is used, so the first request always writes the date.
                // The stored value is written in round-trip "O" form and converted back to UTC on
                // parse.
                DateTime lastActiveDate = lastActiveClaim != null ? DateTime.Parse(lastActiveClaim.Value).ToUniversalTime() : DateTime.MinValue;

                // Example: last activity at 12:00:00. A request at 12:00:20 gives 12:00:30, which
                // is not before now, so nothing is written; a request at 12:00:31 writes a new
                // date.
                if (lastActiveDate + UserActivityGranularity < DateTime.UtcNow)
                    await claimService.UpdateClaimAsync(user.Id, "LastActivityDate", DateTime.UtcNow.ToString("O"));
            }
        }

        await _next.Invoke(httpContext);
    }
}
