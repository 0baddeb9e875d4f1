/*
 * Workflow activity that builds an HTTP request from its parameters, sends it with a named client
 * from IHttpClientFactory, and stores the status code and response body as results. Every answer
 * received, whatever its code, produces results; only the chosen port differs. Failures before an
 * answer arrives throw out of the activity.
 */
using System.Globalization;
using System.Text;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Sends an HTTP request; Success on a 2xx answer, Error otherwise. Headers are lines of
/// "Name: value".
/// </summary>
public sealed class HttpRequestActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<HttpRequestActivity>("HttpRequest", "Sends an HTTP request",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.Error],
        [
            new ActivityParameter.SelectorParameter<SelectorData.HttpRequestMethodData>("Method", true, ParameterSourceTypes.HttpRequestMethod) { DisplayOnBlock = true },
            new ActivityParameter.PlainTextParameter("Url", true) { DisplayOnBlock = true },
            new ActivityParameter.MultilineTextParameter("Headers"),
            new ActivityParameter.SelectorParameter<SelectorData.HttpRequestContentTypeData>("ContentType", false, ParameterSourceTypes.HttpContentType),
            new ActivityParameter.MultilineTextParameter("Body"),
        ],
        [new ActivityResult("StatusCode", ActivityDataTypes.Number), new ActivityResult("Response", ActivityDataTypes.Text)]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        // The method defaults to GET when unset; the Url is required.
        using var request = new HttpRequestMessage(new HttpMethod(await context.TextAsync("Method") ?? "GET"), await context.RequiredTextAsync("Url"));
        var body = await context.TextAsync("Body");
        if (!string.IsNullOrEmpty(body))
        {
            // A body is sent only when it is non-empty, as UTF-8, with text/plain when no content
            // type is chosen.
            request.Content = new StringContent(body, Encoding.UTF8, await context.TextAsync("ContentType") ?? "text/plain");
        }

        // Each non-blank line is one header, and trimming also drops the carriage return of CRLF
        // text. Only the first colon splits, so "X-Key: a:b" gives the name X-Key and the value
        // "a:b". Lines without a colon, or starting with one, are skipped.
        foreach (var line in (await context.TextAsync("Headers") ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var colon = line.IndexOf(':');
            if (colon > 0)
            {
                request.Headers.TryAddWithoutValidation(line[..colon].Trim(), line[(colon + 1)..].Trim());
            }
        }

        // The client is named after the activity class, so settings registered under that name
        // apply.
        using var client = context.Services.GetRequiredService<IHttpClientFactory>().CreateClient(nameof(HttpRequestActivity));
        // A connection failure or timeout throws here instead of taking the Error port.
        using var response = await client.SendAsync(request, context.CancellationToken);
        var code = (int)response.StatusCode;
        context.SetResult("StatusCode", ActivityDataTypes.Number, code.ToString(CultureInfo.InvariantCulture));
        context.SetResult("Response", ActivityDataTypes.Text, await response.Content.ReadAsStringAsync(context.CancellationToken));
        context.Comment = $"{request.Method} {request.RequestUri} answered {code}";
        // Success means a status of 200 to 299. E.g. a 404 still stores its code and body, then
        // goes over Error.
        return response.IsSuccessStatusCode ? PortOutcomes.Success : PortOutcomes.Error;
    }
}
