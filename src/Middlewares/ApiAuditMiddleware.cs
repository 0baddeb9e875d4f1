/*
 * Buffers what the rest of the pipeline writes and sends it as a JSON object whose Response
 * property holds that body as one string. InvokeAsync swaps in a memory stream, runs the next
 * delegate, reads the buffer back and passes the JSON to ResetResponseBodyAsync, which writes it
 * to the real stream and restores that stream on the response. On any exception,
 * HandleExceptionAsync sends a 500 with a fixed error object through the same writer.
 */
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace Master.Middlewares;

public class ApiAuditMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IHttpContextAccessor _httpContextAccessor;
    public ApiAuditMiddleware(RequestDelegate next, IHttpContextAccessor httpContextAccessor)
    {
        _next = next;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Получить статус код и сам ответ
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public async Task InvokeAsync(HttpContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        // Kept so the real stream can be written to and put back after buffering, on both the
        // success and the error path.
        Stream originalResponseBody = context.Response.Body;
        using var responseBodyStream = new MemoryStream();

        try
        {
            // From here every write by later middleware lands in the buffer, so nothing reaches
            // the client before it is wrapped.
            context.Response.Body = responseBodyStream;

            await _next(context);

            var routeData = context.GetRouteData();
            var controller = routeData.Values["controller"]?.ToString();
            var action = routeData.Values["action"]?.ToString();
            var userName = context.User.Identity.Name;
            var statusCode = context.Response.StatusCode;

            // Rewinds the buffer so the reader starts at the first byte that later middleware
            // wrote.
            context.Response.Body.Seek(0, SeekOrigin.Begin);
            var responseBody = await new StreamReader(responseBodyStream).ReadToEndAsync(); ;
            
            // Example: a body of {"id":1} goes out as {"Response":"{\"id\":1}"}, with the status
            // code left as the pipeline set it.
            var response = new { Response = responseBody };
            var responseJson = JsonConvert.SerializeObject(response);

            await ResetResponseBodyAsync(context, originalResponseBody, responseJson);
        }
        // Error handling since we are in the middleware
        catch (Exception ex)
        {
            // Any failure, inside the pipeline or while wrapping, is answered with a 500 and a
            // general error, without the exception's message.
            await HandleExceptionAsync(context, ex, originalResponseBody);
        }
    }

    /// <summary>
    /// Проброс ответа дальше
    /// </summary>
    /// <param name="context"></param>
    /// <param name="originalResponseBody"></param>
    /// <param name="responseContent"></param>
    /// <returns></returns>
    private static async Task ResetResponseBodyAsync(HttpContext context, Stream originalResponseBody, string responseContent)
    {
        using (var responseStream = new MemoryStream())
        await using (var writer = new StreamWriter(responseStream))
        {
            await writer.WriteAsync(responseContent);
            await writer.FlushAsync();

            responseStream.Seek(0, SeekOrigin.Begin);
            // Taken from the byte length of the encoded text, not from the string length.
            context.Response.ContentLength = responseStream.Length;
            await responseStream.CopyToAsync(originalResponseBody);

            context.Response.Body = originalResponseBody;
        }
    }

    /// <summary>
    /// Обработка ошибок
    /// </summary>
    /// <param name="context"></param>
    /// <param name="exception">Исключение</param>
    /// <param name="originalResponseBody"></param>
    /// <returns></returns>
    private static async Task HandleExceptionAsync(HttpContext context, Exception exception, Stream originalResponseBody)
    {
        var errorResponse = new
        {
            Error = "Внутренняя ошибка сервера"
        };

        var errorResponseJson = JsonConvert.SerializeObject(errorResponse);

        context.Response.StatusCode = 500;

        await ResetResponseBodyAsync(context, originalResponseBody, errorResponseJson);
    }
}
