/*
 * Registers SingleUserSessionMiddleware in the application request pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Master.Middlewares;

public static class SingleUserSessionMiddlewareExtensions
{
    public static IApplicationBuilder UseSingleUserSession(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<SingleUserSessionMiddleware>();
    }
}
