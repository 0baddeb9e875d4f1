/*
 * Maps WorkflowStartingException and WorkflowEditRunningException to 400 responses carrying the
 * exception message. Every other exception returns null, so the filter tries the next handler.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.Workflows.Core.Exceptions;

namespace Master.Attributes.ExceptionHandlers;

internal sealed class WorkflowApiExceptionHandler : IApiExceptionHandler
{
    private readonly ExceptionContext _context;

    public WorkflowApiExceptionHandler(ExceptionContext context)
    {
        _context = context;
    }

    public ApiExceptionHandlerResult? HandleException() =>
        _context.Exception switch
        {
            WorkflowStartingException => new(400, _context.Exception.Message),
            WorkflowEditRunningException => new(400, _context.Exception.Message),

            _ => null
        };
}
