/*
 * Turns one event subscription into one action for one logged event. RunAsync parses the
 * subscription's handler configuration into named action parameters and then picks a branch by
 * handler type. Each branch reads those parameters by case-insensitive name, does its work and
 * returns a short text of what happened, or throws so that RunAsync fails. The work item and
 * workflow branches take their target id from the subscription. The HTTP branch may fall back to
 * the event's data as the body, and the procedure branch opens its own PostgreSQL connection from
 * configuration.
 */
using System.Text;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using NpgsqlTypes;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// Runs the handler of an event subscription for an event, with the subscription's action
/// parameters: starts the work definition or the workflow named by ActionEntityId, sends an HTTP
/// request (parameters Url, Method, ContentType and Body; the body is the event's data unless
/// given) or calls a database procedure (parameter Procedure, the others its arguments in order).
/// </summary>
public class EventHandlerRunner(IServiceProvider services, IHttpClientFactory httpClientFactory, IConfiguration configuration)
{
    /// <summary>
    /// What the handler did; throws when it failed.
    /// </summary>
    public Task<string> RunAsync(EventSubscription subscription, EventLog log, CancellationToken cancellationToken)
    {
        // Parsed before the switch, so malformed configuration JSON throws even for an unknown
        // handler type, while a blank configuration gives an empty list.
        var parameters = ActionParametersOf(subscription.HandlerConfiguration);
        // Target is evaluated inside each arm, so only the work item and workflow branches need
        // ActionEntityId; the HTTP and procedure branches still run when it is null.
        return subscription.HandlerType switch
        {
            EventHandlerTypes.WorkItem => StartWorkAsync(Target(subscription), parameters, cancellationToken),
            EventHandlerTypes.Workflow => StartWorkflowAsync(Target(subscription), parameters),
            EventHandlerTypes.Http => SendAsync(parameters, log, cancellationToken),
            EventHandlerTypes.Procedure => CallProcedureAsync(parameters, cancellationToken),
            _ => throw new InvalidOperationException($"Unknown handler type {subscription.HandlerType}"),
        };
    }

    private async Task<string> StartWorkAsync(long workDefinitionId, List<EventActionParameterModel> parameters, CancellationToken cancellationToken)
    {
        // The service is resolved per call from the injected provider. Each action parameter
        // becomes a task parameter with the same name, value and data type, and the start is
        // recorded as an API start by the system user.
        var result = await services.GetRequiredService<IWorkService>().StartAsync(new WorkLaunchModel
        {
            WorkDefinitionId = workDefinitionId,
            StartType = StartType.Api,
            SentParameters = new ParamsForSend
            {
                TaskParameters = parameters.Select(p => new ComplexTaskParameters { Name = p.Name, Value = p.ParameterValue, DataType = p.Type }).ToList(),
            },
            User = SystemMasterUser.Create(),
        }, cancellationToken);
        // Any status other than Queued counts as failure, so RunAsync throws with that status in
        // its message.
        if (result.WorkItemStartStatus != WorkItemStartStatus.Queued)
        {
            throw new InvalidOperationException($"Work definition {workDefinitionId} was not started: {result.WorkItemStartStatus}");
        }

        return $"Work item {result.WorkItemId} of work definition {workDefinitionId} queued";
    }

    private async Task<string> StartWorkflowAsync(long workflowSchemaId, List<EventActionParameterModel> parameters)
    {
        // Every action parameter goes over as plain text with its type dropped, and a null value
        // is sent as an empty string.
        await services.GetRequiredService<IWorkflowListService>().StartAsync(workflowSchemaId, true,
            parameters.Select(p => (ActivityParameter)new ActivityParameter.PlainTextParameter(p.Name) { Value = p.ParameterValue ?? string.Empty }).ToList());
        return $"Workflow {workflowSchemaId} started";
    }

    private async Task<string> SendAsync(List<EventActionParameterModel> parameters, EventLog log, CancellationToken cancellationToken)
    {
        var url = Value(parameters, "Url") ?? throw new InvalidOperationException("The HTTP handler has no Url parameter");
        // Method defaults to POST when no Method parameter is given; otherwise the name is passed
        // to HttpMethod as written.
        using var request = new HttpRequestMessage(new HttpMethod(Value(parameters, "Method") ?? "POST"), url);
        // GET and HEAD carry no body. Every other method sends the Body parameter or, when it is
        // absent, the event's raw data, as UTF-8, with ContentType defaulting to application/json.
        if (request.Method != HttpMethod.Get && request.Method != HttpMethod.Head)
        {
            request.Content = new StringContent(Value(parameters, "Body") ?? log.EventData, Encoding.UTF8, Value(parameters, "ContentType") ?? "application/json");
        }

        // The reply body is read in full before the status is checked, so a failure carries the
        // server's reply as well.
        using var response = await httpClientFactory.CreateClient().SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        // Keeps the numeric status, the reason and at most the first 1000 characters of the reply;
        // a 404 with a 5000-character page gives "404 Not Found: " followed by the page's first
        // 1000 characters.
        var result = $"{(int)response.StatusCode} {response.ReasonPhrase}: {(text.Length > 1000 ? text[..1000] : text)}";
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(result);
        }

        return result;
    }

    private async Task<string> CallProcedureAsync(List<EventActionParameterModel> parameters, CancellationToken cancellationToken)
    {
        // Every parameter other than Procedure, matched case-insensitively, becomes a positional
        // argument in list order.
        var name = Value(parameters, "Procedure") ?? throw new InvalidOperationException("The procedure handler has no Procedure parameter");
        var arguments = parameters.Where(p => !p.Name.Equals("Procedure", StringComparison.OrdinalIgnoreCase)).ToList();
        // Each dot-separated part is quoted as an identifier with inner double quotes doubled, so
        // billing.close_month becomes "billing"."close_month"; quoted names keep their case in
        // PostgreSQL.
        var quoted = string.Join(".", name.Split('.').Select(part => "\"" + part.Replace("\"", "\"\"") + "\""));
        await using var connection = new NpgsqlConnection(configuration.GetConnectionString("DefaultConnection"));
        await connection.OpenAsync(cancellationToken);
        // Placeholders are numbered from zero to match the loop below: three arguments give CALL
        // "x"(@p0, @p1, @p2), and no arguments give empty parentheses.
        await using var command = new NpgsqlCommand($"CALL {quoted}({string.Join(", ", arguments.Select((_, i) => "@p" + i))})", connection);
        for (var i = 0; i < arguments.Count; i++)
        {
            // Each value is sent with unknown type so that PostgreSQL resolves it against the
            // procedure's signature, and a null value is sent as DBNull.
            command.Parameters.Add(new NpgsqlParameter("p" + i, NpgsqlDbType.Unknown) { Value = (object?)arguments[i].ParameterValue ?? DBNull.Value });
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
        return $"Procedure {name} called";
    }

    /// <summary>
    /// Used only by the work item and workflow branches; a subscription with no ActionEntityId
    /// fails with its id in the message.
    /// </summary>
    private static long Target(EventSubscription subscription) =>
        subscription.ActionEntityId ?? throw new InvalidOperationException($"Event subscription {subscription.Id} names no entity to start");

    /// <summary>
    /// The first match by case-insensitive name wins, so a later duplicate is ignored; a missing
    /// parameter and one with a null value both give null.
    /// </summary>
    private static string? Value(List<EventActionParameterModel> parameters, string name) =>
        parameters.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.ParameterValue;

    /// <summary>
    /// The action parameters kept in the handler configuration under "ActionParameters".
    /// </summary>
    private static List<EventActionParameterModel> ActionParametersOf(string configuration)
    {
        // A blank configuration means no parameters rather than a parse error.
        if (string.IsNullOrWhiteSpace(configuration))
        {
            return [];
        }

        using var document = JsonDocument.Parse(configuration);
        // Only an array under the exact, case-sensitive key ActionParameters is read, and a
        // missing key or a non-array value gives an empty list. Inside the elements, property
        // names match case-insensitively.
        return document.RootElement.TryGetProperty("ActionParameters", out var list) && list.ValueKind == JsonValueKind.Array
            ? list.Deserialize<List<EventActionParameterModel>>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? []
            : [];
    }
}
