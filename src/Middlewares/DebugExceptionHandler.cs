/*
 * Logs each unhandled exception as an error and returns false, leaving it to any later handler or
 * the default handling.
 */
using Microsoft.AspNetCore.Diagnostics;

namespace Master.Middlewares;

public class DebugExceptionHandler(ILogger<DebugExceptionHandler> logger) : IExceptionHandler
{
    public ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
    {
        logger.LogError("DebugExceptionHandler Error: {exception}", exception);
        return ValueTask.FromResult(false);
    }
}
