using System.Net;
using System.Threading.RateLimiting;
using EVVIVIO.Master.Infrastructure.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace Master.Services.Extensions;

/// <summary>
/// Web server settings that Startup applies: limits, rate limiting, cookies, proxies, CORS,
/// outbound HTTP and telemetry.
/// </summary>
public static class WebServiceCollectionExtensions
{
    /// <summary>
    /// Packages and attachments are large: request bodies and multipart sections up to 1 GiB.
    /// </summary>
    public static IServiceCollection ConfigureAppLimits(this IServiceCollection services)
    {
        const long maxBody = 1L << 30;
        services.Configure<KestrelServerOptions>(options => options.Limits.MaxRequestBodySize = maxBody);
        services.Configure<FormOptions>(options =>
        {
            options.MultipartBodyLengthLimit = maxBody;
            options.ValueLengthLimit = int.MaxValue;
        });
        return services;
    }

    /// <summary>
    /// The "fixed" policy: per client address, 10 requests in 10 seconds, then 429.
    /// </summary>
    public static IServiceCollection AddAppRateLimiter(this IServiceCollection services)
    {
        services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            options.AddPolicy("fixed", context => RateLimitPartition.GetFixedWindowLimiter(
                context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
                _ => new FixedWindowRateLimiterOptions { PermitLimit = 10, Window = TimeSpan.FromSeconds(10) }));
        });
        return services;
    }

    /// <summary>
    /// Cookies are HTTP-only and SameSite=Lax; no consent is asked, the cookies being needed to
    /// sign in.
    /// </summary>
    public static IServiceCollection ConfigureAppCookiePolicy(this IServiceCollection services)
    {
        services.Configure<CookiePolicyOptions>(options =>
        {
            options.CheckConsentNeeded = _ => false;
            options.MinimumSameSitePolicy = SameSiteMode.Lax;
            options.HttpOnly = Microsoft.AspNetCore.CookiePolicy.HttpOnlyPolicy.Always;
        });
        return services;
    }

    /// <summary>
    /// The "ForwardedHeaders" section (MitigationMode, KnownProxies, KnownNetworks as
    /// "address/prefix"): the mitigation middleware reads it, and forwarded headers are taken only
    /// from the proxies and networks it names.
    /// </summary>
    public static IServiceCollection ConfigureForwardHeaders(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection("ForwardedHeaders");
        services.Configure<ForwardedForHeaderSettings>(section);
        var settings = section.Get<ForwardedForHeaderSettings>() ?? new ForwardedForHeaderSettings();
        services.Configure<ForwardedHeadersOptions>(options =>
        {
            options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
            foreach (var proxy in settings.KnownProxies)
            {
                if (IPAddress.TryParse(proxy, out var address))
                {
                    options.KnownProxies.Add(address);
                }
            }
            foreach (var network in settings.KnownNetworks)
            {
                if (System.Net.IPNetwork.TryParse(network, out var parsed))
                {
                    options.KnownIPNetworks.Add(parsed);
                }
            }
        });
        return services;
    }

    /// <summary>
    /// CORS services; no origin is allowed unless an endpoint names a policy.
    /// </summary>
    public static IServiceCollection AddAppCorsPolicy(this IServiceCollection services)
    {
        services.AddCors();
        return services;
    }

    /// <summary>
    /// IHttpClientFactory for outbound calls (workflow HTTP steps, event handlers).
    /// </summary>
    public static IServiceCollection RegisterHttpClient(this IServiceCollection services)
    {
        services.AddHttpClient();
        return services;
    }

    /// <summary>
    /// Traces and metrics of requests and outbound calls, sent over OTLP to
    /// "OpenTelemetry:Endpoint"; off when that key is empty.
    /// </summary>
    public static IServiceCollection AddOTel(this IServiceCollection services, IConfiguration configuration)
    {
        var endpoint = configuration["OpenTelemetry:Endpoint"];
        if (string.IsNullOrEmpty(endpoint))
        {
            return services;
        }
        services.AddOpenTelemetry()
            .ConfigureResource(resource => resource.AddService("Master"))
            .WithTracing(tracing => tracing.AddAspNetCoreInstrumentation().AddHttpClientInstrumentation()
                .AddOtlpExporter(options => options.Endpoint = new Uri(endpoint)))
            .WithMetrics(metrics => metrics.AddAspNetCoreInstrumentation().AddHttpClientInstrumentation()
                .AddOtlpExporter(options => options.Endpoint = new Uri(endpoint)));
        return services;
    }
}
