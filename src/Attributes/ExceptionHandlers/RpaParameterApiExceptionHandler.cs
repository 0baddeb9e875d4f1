/*
 * Reports duplicate RpaParameter keys as 400 "Parameter with key ... already exists". A result is
 * produced only when the exception's inner message contains "RpaParameter_Key". The key text comes
 * from the exception's Data["Key"] entry, or is "unknown" when that entry is absent.
 * DbUpdateException and every other exception go through the same check. A null exception or a
 * non-matching message yields null.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;

namespace Master.Attributes.ExceptionHandlers;

internal sealed class RpaParameterApiExceptionHandler : IApiExceptionHandler
{
    private const string Key = "Key";

    private readonly ExceptionContext _context;

    public RpaParameterApiExceptionHandler(ExceptionContext context)
    {
        _context = context;
    }

    public ApiExceptionHandlerResult? HandleException() =>
        _context.Exception switch
        {
            DbUpdateException => MakeDbUpdateExceptionHandlerResult(),
            null => null,

            _ => MakeGenericExceptionHandlerResult()
        };

    private ApiExceptionHandlerResult? MakeDbUpdateExceptionHandlerResult()
    {
        string? innerMessage = _context.Exception.InnerException?.Message;

        // Only the direct inner exception is checked, not deeper ones, so a match nested two
        // levels down returns null.
        if (innerMessage is null || !innerMessage.Contains("RpaParameter_Key"))
        {
            return null;
        }

        // Extract parameter key from exception data
        string parameterKey = _context.Exception.Data[Key]?.ToString() ?? "unknown";

        return new ApiExceptionHandlerResult(400, "Parameter with key \"" + parameterKey + "\" already exists");
    }

    private ApiExceptionHandlerResult? MakeGenericExceptionHandlerResult()
    {
        string? innerMessage = _context.Exception.InnerException?.Message;

        if (innerMessage is null || !innerMessage.Contains("RpaParameter_Key"))
        {
            return null;
        }

        // Extract parameter key from exception data
        string parameterKey = _context.Exception.Data[Key]?.ToString() ?? "unknown";

        return new ApiExceptionHandlerResult(400, "Parameter with key \"" + parameterKey + "\" already exists");
    }
}
