using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace EVVIVIO.Master.Common.Extensions;

public static class HttpContextExtensions
{
    /// <summary>
    /// A request to the REST APIs (V1, V2, NuGet), all under "/api".
    /// </summary>
    public static bool IsApiContext(this HttpContext context)
        => context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A SignalR request: an endpoint of a hub, or a path whose first segment names a hub
    /// ("/agentHub", "/agentHub/negotiate", ...) when routing has not run yet.
    /// </summary>
    public static bool IsHubContext(this HttpContext context)
    {
        if (context.GetEndpoint()?.Metadata.GetMetadata<HubMetadata>() != null)
        {
            return true;
        }

        var path = context.Request.Path.Value;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        var firstSegment = path.TrimStart('/').Split('/')[0];
        return firstSegment.EndsWith("hub", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsApiOrHubContext(this HttpContext context)
        => context.IsApiContext() || context.IsHubContext();
}
