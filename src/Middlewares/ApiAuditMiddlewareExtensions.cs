/*
 * Adds ApiAuditMiddleware to the pipeline at the point where UseApiAudit is called.
 */
namespace Master.Middlewares;

public static class ApiAuditMiddlewareExtensions
{
    public static IApplicationBuilder UseApiAudit(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<ApiAuditMiddleware>();
    }
}
