/*
 * Declares an immutable, value-compared record holding one data queue's configuration, with a
 * Description on each field that tells MCP clients what the field holds.
 */
using System.ComponentModel;

namespace Master.McpServer.Models;

/// <summary>
/// The property: target attaches each Description to the generated property rather than to the
/// constructor parameter; the time and delay values are in seconds, and a null SlaTotal or
/// AccessGroupName means no SLA or no access group.
/// </summary>
[Description("A data queue configuration. Contains the queue ID, name, processing settings, retry policy, and SLA configuration.")]
public record McpDataQueue(
    [property: Description("Unique identifier of the data queue")] long Id,
    [property: Description("Name of the data queue")] string Name,
    [property: Description("Optional description of the data queue's purpose")] string? Description,
    [property: Description("Maximum time in seconds a queue item may spend in processing before being considered timed out")] int MaxProcessingTime,
    [property: Description("Maximum total execution time in seconds allowed for a queue item")] int MaxExecutionTime,
    [property: Description("Whether automatic retries are enabled for failed items")] bool UseRetries,
    [property: Description("Maximum number of retry attempts for a failed item (relevant when UseRetries is true)")] int MaxRetries,
    [property: Description("Delay in seconds between retry attempts (relevant when UseRetries is true)")] int RetryDelay,
    [property: Description("Default SLA deadline in seconds applied to items in this queue, or null if no SLA is configured")] int? SlaTotal,
    [property: Description("Name of the access group this queue belongs to, or null if not restricted")] string? AccessGroupName);
