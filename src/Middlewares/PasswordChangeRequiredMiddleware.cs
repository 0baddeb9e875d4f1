/*
 * Checks signed-in page requests for a required or overdue password change before the rest of the
 * pipeline runs. A required-change claim sends the user to SetNewPassword. Otherwise, a last
 * change older than PasswordExpirationDays sends the user to ChangePassword, with the current
 * address as returnUrl. RedirectOrBlock answers API requests with 401 instead, and in both cases
 * the next delegate is not called.
 */
using Microsoft.AspNetCore.Http.Extensions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Infrastructure.UserAuth;

namespace Master.Middlewares;

public class PasswordChangeRequiredMiddleware
{
    private readonly RequestDelegate _next;
    private readonly SecurityConfiguration _securityConfiguration;

    public PasswordChangeRequiredMiddleware(RequestDelegate next, SecurityConfiguration securityConfiguration)
    {
        _next = next;
        _securityConfiguration = securityConfiguration;
    }

    public async Task InvokeAsync(HttpContext context, IClaimService claimService)
    {
        // The exempt paths include both target pages, so a redirected user is not redirected
        // again. Login, logout, the agent hub and anything under /Filters are exempt too.
        if (!context.IsHubContext() && !context.Request.IsAjaxRequest() && context.User.IsApplicationAuthenticated()
            && context.Request.Path != "/Identity/Account/Login"
            && context.Request.Path != "/Identity/Account/Logout"
            && context.Request.Path != "/agentHub"
            && context.Request.Path != "/Identity/Account/SetNewPassword"
            && !context.Request.Path.StartsWithSegments("/Identity/Account/ChangePassword")
            && !context.Request.Path.StartsWithSegments("/Filters") && !string.IsNullOrEmpty(context.User.Identity.Name)
            && context.User.Identity != null)
        {
            var passwordChangeRequired = claimService.GetPasswordChangeRequiredClaim(context.User.Claims);
            if (passwordChangeRequired)
            {
                RedirectOrBlock(context, "/Identity/Account/SetNewPassword");
                return;
            }

            // A missing claim counts as the earliest possible date, so while expiry is on, the
            // password is treated as expired.
            var lastPasswordChangeDate = claimService.GetLastPasswordChangeDateClaim(context.User.Claims) ?? DateTime.MinValue;

            var passwordExpirationDays = _securityConfiguration.PasswordExpirationDays;
            // Zero or less turns expiry off. Example: with 90 days and a last change 91 days ago,
            // the sum lies in the past, so the user is redirected.
            var passwordExpired = passwordExpirationDays > 0 && lastPasswordChangeDate.AddDays(passwordExpirationDays) < DateTime.UtcNow;
            if (passwordExpired)
            {
                RedirectOrBlock(context, $"/Identity/Account/ChangePassword?returnUrl={Uri.EscapeDataString(context.Request.GetEncodedPathAndQuery())}");
                return;
            }
        }

        await _next(context).ConfigureAwait(true);
    }

    private static void RedirectOrBlock(HttpContext context, string location)
    {
        context.Response.Clear();

        if (context.IsApiContext())
        {
            context.Response.StatusCode = 401;
        }
        else
        {
            context.Response.Redirect(location);
        }
    }
}
