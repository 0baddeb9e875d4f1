/*
 * Signs out signed-in users whose account is locked out or whose security stamp has changed, and
 * redirects them to AccessDenied. It looks at non-AJAX, non-API and non-hub requests that carry an
 * identity name. It loads the user by that name and compares the stamp in the cookie claims with
 * the stored one. Requests for unknown users, or that pass both checks, continue down the
 * pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Services.Abstractions;
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using EVVIVIO.Master.Common.UserAuth;

namespace Master.Middlewares;

public class UserActivationMiddleware
{
    private readonly RequestDelegate _next;

    public UserActivationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext httpContext,
        IUserReadService userReadService, IAppAuthenticationService appAuthService, ILockOutManager lockOutManager)
    {
        if (!httpContext.Request.IsAjaxRequest() && !httpContext.IsApiOrHubContext() && !string.IsNullOrEmpty(httpContext.User.Identity.Name))
        {
            var user = await userReadService.FindByNameAsync(httpContext.User.Identity.Name);
            
            // The stamp is read from the request's claims; it may be absent, and
            // CheckSecurityStampIsValid then lets the request through.
            var contextSecurityStamp = httpContext.User.FindFirstValue("AspNet.Identity.SecurityStamp");

            if (user != null)
            {
                // Either condition alone is enough to end the session; returning early keeps the
                // rest of the pipeline from running.
                if (lockOutManager.IsLockoutEnabled(user) || !CheckSecurityStampIsValid(contextSecurityStamp, user))
                {
                    await appAuthService.SignOutAsync(includeEvvivio: false);
                    httpContext.Response.Redirect("/Identity/Account/AccessDenied");
                    return;
                }
            }
        }

        await _next.Invoke(httpContext);
    }

    /// <summary>
    /// Returns true when either stamp is missing or empty, so only two present but different values
    /// count as invalid. The match ignores case.
    /// </summary>
    private bool CheckSecurityStampIsValid(string contextSecurityStamp, MasterAppUser user)
    {
        if (string.IsNullOrEmpty(contextSecurityStamp) || string.IsNullOrEmpty(user.SecurityStamp))
        {
            return true;
        }

        return user.SecurityStamp.Equals(contextSecurityStamp, StringComparison.OrdinalIgnoreCase);
    }
}
