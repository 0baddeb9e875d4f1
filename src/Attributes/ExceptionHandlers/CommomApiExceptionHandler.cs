/*
 * Maps general domain exceptions to HTTP status codes and returns the exception message as the
 * body. Authorization and secure-data failures give 403, a missing item gives 404, and validation
 * or reference conflicts give 400. Unmatched exceptions return null so later handlers can try.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Exceptions.DataExceptions;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;

namespace Master.Attributes.ExceptionHandlers;

internal sealed class CommomApiExceptionHandler : IApiExceptionHandler
{
    private readonly ExceptionContext _context;

    public CommomApiExceptionHandler(ExceptionContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Type patterns also match derived types, so ArgumentNullException and ObjectDisposedException
    /// become 400 here too. A specific subclass needs its arm above the base-type arm to get its
    /// own code.
    /// </summary>
    public ApiExceptionHandlerResult? HandleException() =>
        _context.Exception switch
        {
            NotAuthorizedException => HandleForbidden(),
            GetSecureDataException => HandleForbidden(),
            ItemNotFoundException => HandleNotFound(),
            InvalidDateException => HandleBadRequest(),
            InvalidAccessGroupException => HandleForbidden(),
            RelatedEntityNotExistsException => HandleBadRequest(),
            ReferencesFoundException => HandleBadRequest(),
            MailAccountUsedByWorkflowException => HandleBadRequest(),

            // Handles Argument Exceptions that should be treated as BadRequest
            ArgumentException => HandleBadRequest(),
            InvalidOperationException => HandleBadRequest(),

            _ => null
        };

    private ApiExceptionHandlerResult HandleForbidden()
        => new(403, message: _context.Exception.Message);

    private ApiExceptionHandlerResult HandleNotFound()
        => new(404, message: _context.Exception.Message);

    private ApiExceptionHandlerResult HandleBadRequest()
        => new(400, message: _context.Exception.Message);
}
