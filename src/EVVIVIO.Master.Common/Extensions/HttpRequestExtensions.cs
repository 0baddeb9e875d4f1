using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.Common.Extensions;

public static class HttpRequestExtensions
{
    /// <summary>
    /// A request sent by page script (jQuery and htmx mark theirs).
    /// </summary>
    public static bool IsAjaxRequest(this HttpRequest request)
        => string.Equals(request.Headers["X-Requested-With"], "XMLHttpRequest", StringComparison.OrdinalIgnoreCase)
           || string.Equals(request.Headers["HX-Request"], "true", StringComparison.OrdinalIgnoreCase);
}
