/*
 * Stores and reads the request's RequestSettings in HttpContext.Items under one fixed key. The
 * value therefore lives only for the current request, and SetRequestSettings must run before
 * GetRequestSettings can return it.
 */
using Master.Filters;
using Microsoft.AspNetCore.Http;

namespace Master.Services.Extensions
{
    public static class HttpContextExtensions
    {
        public static RequestSettings GetRequestSettings(this HttpContext context)
        {
            return (RequestSettings)context.Items["RequestSettings"];
        }

        public static void SetRequestSettings(this HttpContext context, RequestSettings requestSettings)
        {
            context.Items["RequestSettings"] = requestSettings;
        }
    }
}
