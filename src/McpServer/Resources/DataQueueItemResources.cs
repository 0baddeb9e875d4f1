using System.ComponentModel;
using System.Text.Json;
using Master.McpServer.Data;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

/// <summary>
/// Resource for querying Data Queue Items within a specific data queue.
/// Data queue items represent individual units of work submitted to a data queue,
/// each with a status, payload data, timing information, and error details.
/// Use this resource to inspect queue item state, diagnose failures, or track processing progress.
///
/// Typical workflow:
/// 1. Read rpa://data-queues to discover available queues and get their IDs.
/// 2. Read rpa://data-queues/{queueId}/items to list all items in a queue.
/// 3. Read rpa://data-queue-items/{id} to get details of a specific item.
/// </summary>
[McpServerResourceType]
[Description("Resource for querying Data Queue Items within a specific data queue.\r\nData queue items represent individual units of work submitted to a data queue,\r\neach with a status, payload data, timing information, and error details.\r\nUse this resource to inspect queue item state, diagnose failures, or track processing progress.\r\n\r\nTypical workflow:\r\n1. Read rpa://data-queues to discover available queues and get their IDs.\r\n2. Read rpa://data-queues/{queueId}/items to list all items in a queue.\r\n3. Read rpa://data-queue-items/{id} to get details of a specific item.")]
public class DataQueueItemResources(IMcpRepository mcpRepository, IMasterUser masterUser)
{
    /// <summary>
    /// Lists all items of a specific data queue as a JSON array.
    /// Use this to inspect the contents and status of a particular queue's work items.
    /// </summary>
    /// <param name="queueId">The ID of the data queue whose items should be listed</param>
    [McpServerResource(UriTemplate = "rpa://data-queues/{queueId}/items", Name = "data-queue-items-list", Title = "List of all items in a data queue", MimeType = "application/json")]
    [Description("Returns a JSON array of all items belonging to the specified data queue, ordered by ID.\r\nEach item includes its status, payload data, timing, error information, and SLA fields.\r\nUse the queue ID from the data queues resource to retrieve items for a specific queue.")]
    public async Task<string> ListDataQueueItemsByQueue([Description("The ID of the data queue whose items should be listed")] long queueId)
    {
        // The token scope is checked before any permission lookup. A token issued without the MCP
        // scope is refused even when its user holds every permission, and the async permission
        // query never runs for it.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            // Refusals come back as a serialized {"Error": ...} object rather than an exception,
            // so the agent still receives a readable JSON result.
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        // Items are guarded by DataQueueDetailsRead, not the DataQueueRead that lists queues. A
        // user may see the queues yet be refused their items.
        if (!await masterUser.HasPermissionAsync(PermissionEnum.DataQueueDetailsRead))
        {
            return JsonSerializer.Serialize(new { Error = "DataQueueDetailsRead permission is required." });
        }

        // Nothing here checks that queueId names an existing queue. Whatever the repository
        // returns is serialized as is.
        var items = await mcpRepository.ListDataQueueItemsByQueueAsync(queueId);

        return JsonSerializer.Serialize(items);
    }

    /// <summary>
    /// Gets details about a specific data queue item by its ID.
    /// Returns the full item data including its status, payload, timing, and any error details.
    /// </summary>
    /// <param name="id">The ID of the data queue item to retrieve</param>
    [McpServerResource(UriTemplate = "rpa://data-queue-items/{id}", Name = "data-queue-item-by-id", Title = "Data queue item details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific data queue item by its ID.\r\nIncludes the full item payload, processing status, timing, error details, and SLA tracking.")]
    public async Task<string> GetDataQueueItemById([Description("The ID of the data queue item to retrieve")] long id)
    {
        // This uses the same scope-then-permission order as the list method. Keep both methods in
        // step when changing either check.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        if (!await masterUser.HasPermissionAsync(PermissionEnum.DataQueueDetailsRead))
        {
            return JsonSerializer.Serialize(new { Error = "DataQueueDetailsRead permission is required." });
        }

        var item = await mcpRepository.GetDataQueueItemByIdAsync(id);
        // Without this check a missing item would serialize as the JSON literal null. The reply
        // names the requested ID instead, e.g. {"Error":"Data queue item with ID 42 not found."}.
        if (item is null)
        {
            return JsonSerializer.Serialize(new { Error = $"Data queue item with ID {id} not found." });
        }

        return JsonSerializer.Serialize(item);
    }
}
