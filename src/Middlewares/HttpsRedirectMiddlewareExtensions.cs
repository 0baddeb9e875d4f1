/*
 * Registers HttpsRedirectMiddleware in the application request pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Master.Middlewares;

public static class HttpsRedirectMiddlewareExtensions
{
    public static IApplicationBuilder UseHttpsRedirect(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<HttpsRedirectMiddleware>();
    }
}
