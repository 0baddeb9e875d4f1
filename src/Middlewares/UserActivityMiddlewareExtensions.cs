/*
 * Registers UserActivityMiddleware in the application request pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Master.Middlewares;

public static class UserActivityMiddlewareExtensions {
    public static IApplicationBuilder UseUserActivityMiddleware(this IApplicationBuilder builder) {
        return builder.UseMiddleware<UserActivityMiddleware>();
    }
}
