/*
 * Maps AgentIsInUseException to a 400 response carrying the exception message. Any other exception
 * yields null, so the filter tries the next handler.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.BusinessLogic.Exceptions;

namespace Master.Attributes.ExceptionHandlers;

internal sealed class AgentApiExceptionHandler : IApiExceptionHandler
{
    private readonly ExceptionContext _context;

    public AgentApiExceptionHandler(ExceptionContext context)
    {
        _context = context;
    }

    public ApiExceptionHandlerResult? HandleException() =>
        _context.Exception switch
        {
            AgentIsInUseException => new(400, _context.Exception.Message),

            _ => null
        };
}
