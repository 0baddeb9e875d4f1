using EVVIVIO.Master.Common.Extensions;

namespace Master.Middlewares;


/// <summary>
/// Sends 404 and 401 responses of pages to the root after the rest of the pipeline has run; API,
/// hub and page script requests get their status as it is, as sign-in's challenge gives it them.
/// </summary>
public class HttpsRedirectMiddleware
{
    private RequestDelegate _next;
    public HttpsRedirectMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        string ssl = context.Request.Headers["X-Forwarded-Proto"];

        await _next(context);

        // The status is checked after later middleware has run, so a 404 or 401 set anywhere in
        // the pipeline leads here.
        if ((context.Response.StatusCode == 404 || context.Response.StatusCode == 401) && !context.Response.HasStarted
            && !context.IsApiOrHubContext() && !context.Request.IsAjaxRequest())
        {
            context.Response.Redirect("/");
        }
        
    }
}
