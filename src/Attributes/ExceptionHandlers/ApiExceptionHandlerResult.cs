/*
 * Carries a handler's status code, log message and action result. A null status becomes 500, and a
 * null result becomes an ObjectResult of the message.
 */
using Microsoft.AspNetCore.Mvc;

namespace Master.Attributes.ExceptionHandlers;

public sealed class ApiExceptionHandlerResult
{
    public ApiExceptionHandlerResult(int? statusCode, string? message = null, IActionResult? result = null)
    {
        StatusCode = statusCode ?? 500;
        Message = message;
        Result = result ?? new ObjectResult(message);
    }

    public int StatusCode { get; set; }

    public string? Message { get; set; }

    public IActionResult? Result { get; set; }
}
