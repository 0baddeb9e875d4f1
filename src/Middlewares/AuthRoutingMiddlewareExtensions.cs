/*
 * Adds AuthRoutingMiddleware to the pipeline where UseAuthRouting is called.
 */
namespace Master.Middlewares;

public static class AuthRoutingMiddlewareExtensions
{
    public static IApplicationBuilder UseAuthRouting(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<AuthRoutingMiddleware>();
    }
}
