using Asp.Versioning.ApiExplorer;
using EVVIVIO.Master.Common.Identity;
using Master.Filters;
using Master.Hubs;
using Master.Middlewares;
using Master.UserAuth.PatAuthentication;
using Microsoft.AspNetCore.Authorization;

namespace Master.Services.Extensions;

/// <summary>
/// The request pipeline parts that Startup.Configure calls.
/// </summary>
public static class AppBuilderExtensions
{
    public const string DataEventHubPath = "/dataEventHub";
    public const string AgentHubPath = "/agentHub";
    public const string HostHubPath = "/hostHub";
    public const string ProjectHubPath = "/projectHub";
    public const string RunnerHubPath = "/runnerHub";
    public const string HealthPath = "/health";
    public const string McpPath = "/mcp";

    /// <summary>
    /// Checks X-Forwarded-For against the known proxies ("ForwardedHeaders" section) before the
    /// forwarded values are applied.
    /// </summary>
    public static IApplicationBuilder UseXForwardedForMitigation(this IApplicationBuilder app)
        => app.UseMiddleware<XForwardedForMitigationMiddleware>();

    /// <summary>
    /// The OpenAPI documents at /swagger, one entry per API version and one for the NuGet feed.
    /// </summary>
    public static IApplicationBuilder UseAppSwagger(this IApplicationBuilder app, IConfiguration configuration, IApiVersionDescriptionProvider provider)
    {
        app.UseSwagger();
        app.UseSwaggerUI(options =>
        {
            foreach (var description in provider.ApiVersionDescriptions)
            {
                options.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
            }
            options.SwaggerEndpoint($"/swagger/{ConfigureSwaggerOptions.NugetSwaggerSectionName}/swagger.json", "NuGet");
        });
        return app;
    }

    /// <summary>
    /// Static files, routing, cookies, cultures, CORS, rate limits, sign-in and its checks, then the
    /// endpoints: controllers, Razor Pages, hubs, MCP and the health check.
    /// </summary>
    public static IApplicationBuilder UseAppEndpoints(this IApplicationBuilder app)
    {
        app.UseHttpsRedirect();
        app.UseStaticFiles();
        app.UseRouting();
        app.UseCookiePolicy();
        app.UseRequestLocalization();
        app.UseCors();
        app.UseRateLimiter();
        app.UseSession();
        app.UseAuthentication();
        app.UseAuthRouting();
        app.UseUserActivation();
        app.UseSingleUserSession();
        app.UsePasswordChangeRequirement();
        app.UseUserActivityMiddleware();
        app.UsePageCookiesProcessor();
        app.UseAuthorization();
        // The current user of the request (after authorization, which signs in the endpoint's schemes, e.g. a bearer token), for the services that read it through IMasterUser.
        app.Use(async (context, next) =>
        {
            context.RequestServices.GetRequiredService<IIdentityProvider>().SetClaimsPrincipal(context.User);
            await next(context);
        });
        app.UseAntiforgery();

        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            endpoints.MapRazorPages();
            endpoints.MapHub<DataEventHub>(DataEventHubPath);
            endpoints.MapHub<AgentHub>(AgentHubPath);
            endpoints.MapHub<HostHub>(HostHubPath);
            endpoints.MapHub<ProjectHub>(ProjectHubPath);
            endpoints.MapHub<RunnerHub>(RunnerHubPath);
            endpoints.MapRazorComponents<Master.Pages.App>().AddInteractiveServerRenderMode();
            // The MCP tools check the token's scopes, so the caller signs in with a personal access token.
            endpoints.MapMcp(McpPath).RequireAuthorization(new AuthorizeAttribute { AuthenticationSchemes = PatAuthenticationOptions.DefaultScheme });
            endpoints.MapHealthChecks(HealthPath);
        });
        return app;
    }
}
