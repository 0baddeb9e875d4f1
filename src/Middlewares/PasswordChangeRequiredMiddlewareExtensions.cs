/*
 * Adds PasswordChangeRequiredMiddleware where UsePasswordChangeRequirement is called. It must
 * follow authentication, because the check reads the signed-in user.
 */
namespace Master.Middlewares;

public static class PasswordChangeRequiredMiddlewareExtensions
{
    public static IApplicationBuilder UsePasswordChangeRequirement(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<PasswordChangeRequiredMiddleware>();
    }
}
