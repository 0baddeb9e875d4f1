/*
 * Registers UserActivationMiddleware in the application request pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Master.Middlewares;

public static class UserActivationMiddlewareExtensions
{
    public static IApplicationBuilder UseUserActivation(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<UserActivationMiddleware>();
    }
}
