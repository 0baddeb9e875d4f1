/*
 * Turns an exception thrown by a controller action into an HTTP response, logs it, and then passes
 * the outcome to an audit callback. ComputeResponse asks handlers in a fixed order, takes the
 * first non-null result and falls back to a 500; it also sets the response status code and result.
 * FinalyzeAudit then looks up a delegate stored in HttpContext.Items under "__AuditFinalyzer" and
 * awaits it when present.
 */
using Master.Attributes.ExceptionHandlers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Master.Attributes;

public sealed class ApiExceptionFilterAttribute<TController> : ExceptionFilterAttribute
    where TController : ControllerBase
{
    private readonly ILogger<TController> _logger;

    public ApiExceptionFilterAttribute(ILogger<TController> logger)
    {
        _logger = logger;
    }

    public override async Task OnExceptionAsync(ExceptionContext context)
    {
        ApiExceptionHandlerResult exceptionResult = ComputeResponse(context);
        _logger.LogError(context.Exception, exceptionResult.Message);
        await FinalyzeAudit(context, exceptionResult);
    }

    private static ApiExceptionHandlerResult ComputeResponse(ExceptionContext context)
    {
        // Order matters because the first non-null result wins. The common handler runs first, so
        // an ArgumentException or InvalidOperationException always becomes its 400. The
        // RpaParameter handler inspects any other exception with a matching inner message,
        // whatever its type.
        List<IApiExceptionHandler> exceptionHandlers =
        [
            new CommomApiExceptionHandler(context),
            new ProjectApiExceptionHandler(context),
            new WorkflowApiExceptionHandler(context),
            new RpaParameterApiExceptionHandler(context),
            new AgentApiExceptionHandler(context)
        ];

        ApiExceptionHandlerResult? handlerResult = null;

        foreach (IApiExceptionHandler exceptionHandler in exceptionHandlers)
        {
            handlerResult = exceptionHandler.HandleException();

            if (handlerResult is not null)
            {
                break;
            }
        }

        if (handlerResult is null)
        {
            // The fallback names the controller and action, for example "Projects.Get: An
            // unhandled error occurred" in the body and a longer message for the log.
            ControllerActionDescriptor? descriptor = context.ActionDescriptor as ControllerActionDescriptor;

            handlerResult = new ApiExceptionHandlerResult(500,
                message:
                $"An unhandled error occurred during executing {descriptor!.ControllerName}.{descriptor.ActionName}",
                result:
                new ObjectResult($"{descriptor.ControllerName}.{descriptor.ActionName}: An unhandled error occurred"));
        }

        context.HttpContext.Response.StatusCode = handlerResult.StatusCode;
        context.Result = handlerResult.Result;
        return handlerResult;
    }

    private static async Task FinalyzeAudit(ExceptionContext context, ApiExceptionHandlerResult result)
    {
        object? action = context.HttpContext.Items["__AuditFinalyzer"];

        // A missing key or a value of any other type is skipped, so requests without auditing
        // still get their error response.
        if (action is Func<ExceptionContext, ApiExceptionHandlerResult, Task> call)
        {
            await call(context, result);
        }
    }
}
