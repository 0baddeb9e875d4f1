/*
 * Internal contract with one parameterless method that yields an ApiExceptionHandlerResult.
 */
namespace Master.Attributes.ExceptionHandlers;

internal interface IApiExceptionHandler
{
    ApiExceptionHandlerResult HandleException();
}
