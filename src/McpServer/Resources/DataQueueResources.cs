using System.ComponentModel;
using System.Text.Json;
using Master.McpServer.Data;
using Master.McpServer.Models;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

/// <summary>
/// Resource for querying Data Queues.
/// Data queues are named processing pipelines that hold data queue items (units of work).
///
/// Typical workflow:
/// 1. Read rpa://data-queues to discover available queues and get their IDs.
/// 2. Read rpa://data-queues/{queueId}/items to list all items in a queue.
/// 3. Read rpa://data-queue-items/{id} to get details of a specific item.
/// </summary>
[McpServerResourceType]
[Description("Resource for querying Data Queues.\r\nData queues are named processing pipelines that hold data queue items (units of work).\r\n\r\nTypical workflow:\r\n1. Read rpa://data-queues to discover available queues and get their IDs.\r\n2. Read rpa://data-queues/{queueId}/items to list all items in a queue.\r\n3. Read rpa://data-queue-items/{id} to get details of a specific item.")]
public class DataQueueResources(IMcpRepository mcpRepository, IMasterUser masterUser)
{
    /// <summary>
    /// Lists all data queues as a JSON array.
    /// Use this to discover available queues and get their IDs for further queries.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://data-queues", Name = "data-queues-list", Title = "List of all available Data Queues", MimeType = "application/json")]
    [Description("Returns a JSON array of all data queues with their IDs, names, descriptions, and configuration.\r\n\r\nUse the queue ID from this list with related resources:\r\n- rpa://data-queues/{queueId}/items  — list all items in a specific queue\r\n- rpa://data-queue-items/{id}        — get a single item by its ID")]
    public async Task<string> ListDataQueues()
    {
        // Scope is checked first. A token lacking the MCP scope is refused whatever the user's
        // permissions, before the permission lookup runs.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        // Listing and reading single queues need DataQueueRead. Their items are guarded by
        // DataQueueDetailsRead instead.
        if (!await masterUser.HasPermissionAsync(PermissionEnum.DataQueueRead))
        {
            return JsonSerializer.Serialize(new { Error = "DataQueueRead permission is required." });
        }

        var dataQueues = await mcpRepository.ListDataQueuesAsync();

        // Default serializer options are used, so property names appear exactly as declared on the
        // returned objects.
        return JsonSerializer.Serialize(dataQueues);
    }

    /// <summary>
    /// Gets details about a specific data queue by its ID.
    /// Returns the queue configuration including its name, description, and processing settings.
    /// </summary>
    /// <param name="id">The ID of the data queue to retrieve</param>
    [McpServerResource(UriTemplate = "rpa://data-queues/{id}", Name = "data-queue-by-id", Title = "Data queue details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific data queue by its ID,\r\nincluding name, description, processing time limits, retry policy, SLA, and access group.")]
    public async Task<string> GetDataQueueById([Description("The ID of the data queue to retrieve")] long id)
    {
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        if (!await masterUser.HasPermissionAsync(PermissionEnum.DataQueueRead))
        {
            return JsonSerializer.Serialize(new { Error = "DataQueueRead permission is required." });
        }

        var dataQueue = await mcpRepository.GetDataQueueByIdAsync(id);
        // A missing queue becomes an error object naming the ID instead of the JSON literal null,
        // e.g. {"Error":"Data queue with ID 7 not found."}.
        if (dataQueue is null)
        {
            return JsonSerializer.Serialize(new { Error = $"Data queue with ID {id} not found." });
        }

        return JsonSerializer.Serialize(dataQueue);
    }
}
