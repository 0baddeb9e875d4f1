/*
 * Turns two domain exceptions thrown by controller actions into HTTP results, and logs every other
 * exception under the controller's logger category.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;

namespace Master.Filters;

public class CommonExceptionFilter<TController> : IExceptionFilter where TController : ControllerBase
{
    private readonly ILogger<TController> _logger;

    public CommonExceptionFilter(ILogger<TController> logger)
    {
        _logger = logger;
    }

    public void OnException(ExceptionContext context)
    {
        var descriptor = context.ActionDescriptor as ControllerActionDescriptor;
        switch (context.Exception)
        {
            // NotAuthorizedException becomes a ForbidResult and ItemNotFoundException a 404;
            // neither is logged.
            case NotAuthorizedException:
                context.Result = new ForbidResult();
                break;
            case ItemNotFoundException:
                context.Result = new NotFoundResult();
                break;
            // Any other exception is only logged with the controller and action names, which are
            // null when the action is not a controller action; no result is set for it.
            default:
                _logger.LogError(context.Exception, "An unhandled error occurred during executing {Controller}.{Action}",
                    descriptor?.ControllerName, descriptor?.ActionName);
                break;
        }
    }
}
