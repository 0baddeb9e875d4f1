namespace Master.Middlewares;


/// <summary>
/// Sends 404 and 401 responses to the root instead of running the rest of the pipeline.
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

        // The status is checked before later middleware has run, so only a status set earlier in
        // the pipeline leads here.
        if (context.Response.StatusCode == 404 || context.Response.StatusCode == 401)
        {
            context.Response.Redirect("/");
        }
        else
        {
            await _next(context);
        }
        
    }
}
