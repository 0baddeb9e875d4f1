using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.Common.Extensions;

public static class HttpContextExtensions
{
    /// <summary>
    /// A request to the REST APIs (V1, V2, NuGet), all under "/api".
    /// </summary>
    public static bool IsApiContext(this HttpContext context)
        => context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A request to one of the program's hubs: a path whose first segment names a hub
    /// ("/agentHub", "/agentHub/negotiate", ...). Blazor's own circuit hub ("/_blazor") is not one:
    /// its connection carries the page settings of the components it renders.
    /// </summary>
    public static bool IsHubContext(this HttpContext context)
    {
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
