/*
 * Adds PageCookiesProcessorMiddleware to the pipeline; only components registered after this call
 * see the request settings it stores.
 */
using Microsoft.AspNetCore.Builder;

namespace Master.Filters
{
    public static class PageCookiesProcessorMiddlewareExtensions
    {
        public static IApplicationBuilder UsePageCookiesProcessor(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<PageCookiesProcessorMiddleware>();
        }
    }
}
