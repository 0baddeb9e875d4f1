/*
 * Adds the registrations that the application startup calls for sign-in, authorization, the
 * directory (LDAP) services and the licence services. These methods only add registrations, so
 * nothing is resolved until the container is built. The bearer scheme's options are set through
 * named options that take a SymmetricSecurityKey from the container, so that key must be
 * registered before the options are first resolved.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.UserAuthentication.Core;
using Master.UserAuth;
using Master.UserAuthentication;
using Master.UserAuth.NuGetApiAuthentication;
using Master.UserAuth.PatAuthentication;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.IdentityModel.Tokens;

namespace Master.Services.Extensions;

public static class AuthServiceCollectionExtensions
{
    /// <summary>
    /// Other code selects the NuGet Basic handler by this exact scheme name.
    /// </summary>
    public const string NuGetBasicScheme = "NugetBasicAuthentication";

    /// <summary>
    /// The sign-in cookie of Identity for the screens (an API or hub request gets 401/403 instead of a
    /// redirect), the "Bearer" JWT of the APIs and hubs (signed with the TokenKey; a hub client may
    /// pass it as the access_token query value), the personal access tokens, and the NuGet API key
    /// and Basic schemes.
    /// </summary>
    public static IServiceCollection AddAppAuthentication(this IServiceCollection services, IConfiguration configuration)
    {
        services.ConfigureApplicationCookie(options =>
        {
            options.LoginPath = "/Identity/Account/Login";
            options.LogoutPath = "/Identity/Account/Logout";
            options.AccessDeniedPath = "/Identity/Account/AccessDenied";
            // Both redirect events go through RedirectOrStatus, so the login and access-denied
            // paths above apply only to screen requests.
            options.Events.OnRedirectToLogin = context => RedirectOrStatus(context, StatusCodes.Status401Unauthorized);
            options.Events.OnRedirectToAccessDenied = context => RedirectOrStatus(context, StatusCodes.Status403Forbidden);
        });

        // No default scheme is set here, so each scheme is chosen by its name. The bearer
        // configure delegate is empty because its options are filled in by the named options
        // below. The PAT and NuGet schemes pass null and keep their default options.
        services.AddAuthentication()
            .AddJwtBearer(AuthenticationSchemes.BearerScheme, _ => { })
            .AddScheme<PatAuthenticationOptions, PatAuthenticationHandler>(PatAuthenticationOptions.DefaultScheme, null)
            .AddScheme<NuGetApiKeyAuthenticationOptions, NuGetApiKeyAuthenticationHandler>(NuGetApiKeyAuthenticationOptions.DefaultScheme, null)
            .AddScheme<AuthenticationSchemeOptions, NuGetBasicAuthenticationHandler>(NuGetBasicScheme, null);
        // ASP.NET Core calls an IClaimsTransformation on every authentication, so this
        // transformation runs for each authenticated request.
        services.AddTransient<IClaimsTransformation, RoleListClaimsTransformation>();
        // Configure<SymmetricSecurityKey> resolves the key from the container when the options are
        // built, and fails if no key is registered.
        services.AddOptions<Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerOptions>(AuthenticationSchemes.BearerScheme)
            .Configure<SymmetricSecurityKey>((options, key) =>
            {
                // Issuer and audience are not checked, but signature and lifetime are. The allowed
                // clock skew is one minute instead of the default five, so a token expiring at
                // 10:00 is accepted until 10:01.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    IssuerSigningKey = key,
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.FromMinutes(1),
                };
                // Assigning a new JwtBearerEvents object replaces any events configured for this
                // scheme before this point.
                options.Events = new Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerEvents
                {
                    OnMessageReceived = context =>
                    {
                        // The access_token query value is taken only for hub requests, because
                        // browser WebSocket and server-sent-event connections cannot send an
                        // Authorization header. Other API requests must use the header. When Token
                        // stays null, the handler reads the header itself.
                        if (context.HttpContext.IsHubContext() && context.Request.Query.TryGetValue("access_token", out var token))
                        {
                            context.Token = token;
                        }

                        return Task.CompletedTask;
                    },
                };
            });
        return services;
    }

    /// <summary>
    /// The token target policies, one policy per permission (named as PermissionAuthorizeAttribute
    /// names it), and their handlers.
    /// </summary>
    public static IServiceCollection AddAppAuthorization(this IServiceCollection services)
    {
        services.AddAuthorization(options =>
        {
            options.AddPolicy(Policies.ApiTargetTokenPolicy, policy => policy.AddRequirements(new TargetRequirement("api")));
            options.AddPolicy("HubTargetToken", policy => policy.AddRequirements(new TargetRequirement("hub")));
            options.AddPolicy(AuthorizationPolicies.ApiOrHubTargetToken, policy => policy.AddRequirements(new TargetRequirement("api", "hub")));
            // Every PermissionEnum name gets its own policy, so a new enum member gets a policy
            // without further code. Because foreach creates a fresh variable on each pass, each
            // lambda captures its own permission name.
            foreach (var permission in Enum.GetNames<PermissionEnum>())
            {
                options.AddPolicy(permission, policy => policy.AddRequirements(new PermissionRequirement(permission)));
            }
        });
        // The target handler is a singleton, so it cannot take scoped services. The permission and
        // group handlers are scoped and are resolved for each request.
        services.AddSingleton<IAuthorizationHandler, TargetRequirementHandler>();
        services.AddScoped<IAuthorizationHandler, PermissionRequirementHandler>();
        services.AddScoped<IAuthorizationHandler, GroupAuthorizationHandler>();
        // SignalR uses IUserIdProvider to map a hub connection to a user id for user-addressed
        // messages.
        services.AddSingleton<IUserIdProvider, UserIdProvider>();
        return services;
    }

    /// <summary>
    /// The directory (LDAP) settings, the directory lookups (their settings cached in process
    /// memory, also in cluster mode) and the directory group synchronizer.
    /// </summary>
    public static IServiceCollection AddActiveDirectorySettingsService(this IServiceCollection services)
    {
        services.AddMemoryCache();
        services.AddScoped<IActiveDirectorySettingsService, ActiveDirectorySettingsService>();
        services.AddScoped<EVVIVIO.Master.Infrastructure.UserAuth.LdapProvider>();
        services.AddScoped<EVVIVIO.Master.Infrastructure.UserAuth.ActiveDirectoryProvider>();
        services.AddScoped<IActiveDirectoryGroupsSynchronizer, ActiveDirectoryGroupsSynchronizer>();
        return services;
    }

    /// <summary>
    /// Sign-in, lockout, token and licence services.
    /// </summary>
    public static IServiceCollection AddAuthenticationServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IAuthService, EVVIVIO.Master.BusinessLogic.Services.AuthService>();
        services.AddScoped<IHostsService, EVVIVIO.Master.BusinessLogic.Services.HostsService>();
        services.AddScoped<IIdentityService, IdentityService>();
        services.AddScoped<ILockOutManager, LockOutManager>();
        services.AddScoped<ICompetitiveLicenseManager, CompetitiveLicenseManager>();
        services.AddScoped<IMasterLicenseManager, MasterLicenseManager>();
        services.AddSingleton<IDesktopSsoService, DesktopSsoService>();
        services.AddScoped<IAppAuthenticationService, AppAuthenticationService>();
        services.AddScoped<PasswordAuthenticationStrategy>();
        services.AddScoped<DirectoryAuthenticationStrategy>();
        services.AddScoped<IAuthenticationMethodManager, AuthenticationMethodManager>();
        services.AddScoped<IAuthenticationManager, AuthenticationManager>();
        services.AddScoped<EVVIVIO.Master.Common.Services.Abstractions.IUserLockoutService, UserLockoutService>();
        services.AddScoped<EVVIVIO.Master.Common.Services.Abstractions.IUserUnblockService, UserUnblockService>();
        services.AddScoped<IMasterLicenseListService, MasterLicenseListService>();
        return services;
    }

    private static Task RedirectOrStatus(RedirectContext<Microsoft.AspNetCore.Authentication.Cookies.CookieAuthenticationOptions> context, int status)
    {
        // API or hub requests, and requests the helper judges to be AJAX, get only the status code
        // and an empty body. All other requests are redirected to RedirectUri, which the cookie
        // handler has already built, including the return address.
        if (context.HttpContext.IsApiOrHubContext() || context.Request.IsAjaxRequest())
        {
            context.Response.StatusCode = status;
        }
        else
        {
            context.Response.Redirect(context.RedirectUri);
        }

        return Task.CompletedTask;
    }
}
