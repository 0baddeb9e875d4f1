/*
 * Maps VersionMustBeHigherException and ActiveVersionDeleteException to 400 responses carrying the
 * exception message. Anything else returns null, so the filter moves on to the next handler.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Exceptions.Project;

namespace Master.Attributes.ExceptionHandlers;

internal sealed class ProjectApiExceptionHandler : IApiExceptionHandler
{
    private readonly ExceptionContext _context;

    public ProjectApiExceptionHandler(ExceptionContext context)
    {
        _context = context;
    }

    public ApiExceptionHandlerResult? HandleException() =>
        _context.Exception switch
        {
            VersionMustBeHigherException => new(400, _context.Exception.Message),
            ActiveVersionDeleteException => new(400, _context.Exception.Message),

            _ => null
        };
}
