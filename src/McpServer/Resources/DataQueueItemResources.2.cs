/*
 * Exposes data queue items as two read-only MCP resources: one lists every item of a queue and one
 * fetches a single item. Each handler runs the same gate in order: the token must carry the MCP
 * scope, the user must then hold DataQueueDetailsRead, and only after that is the repository
 * queried. Refusals and misses come back as serialized ErrorResponse JSON rather than as
 * exceptions, so the client still receives a readable body.
 */
using System.ComponentModel;
using System.Text.Json;
using ModelContextProtocol.Server;
using Master.McpServer.Data;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

[McpServerResourceType]
[Description(
    "Resource for querying Data Queue Items within a specific data queue.\n" +
    "Data queue items represent individual units of work submitted to a data queue,\n" +
    "each with a status, payload data, timing information, and error details.\n" +
    "Use this resource to inspect queue item state, diagnose failures, or track processing progress.\n\n" +
    "Typical workflow:\n" +
    "1. Read rpa://data-queues to discover available queues and get their IDs.\n" +
    "2. Read rpa://data-queues/{queueId}/items to list all items in a queue.\n" +
    "3. Read rpa://data-queue-items/{id} to get details of a specific item.")]
public class DataQueueItemResources
{
    private readonly IMcpRepository _mcpRepository;
    private readonly IMasterUser _masterUser;

    public DataQueueItemResources(IMcpRepository mcpRepository, IMasterUser masterUser)
    {
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
    }

    [McpServerResource(UriTemplate = "rpa://data-queues/{queueId}/items",
         Name = "data-queue-items-list", Title = "List of all items in a data queue", MimeType = "application/json")]
    [Description("Returns a JSON array of all items belonging to the specified data queue, ordered by ID.\n" +
        "Each item includes its status, payload data, timing, error information, and SLA fields.\n" +
        "Use the queue ID from the data queues resource to retrieve items for a specific queue.")]
    public async Task<string> ListDataQueueItemsByQueue(
        [Description("The ID of the data queue whose items should be listed")]
        long queueId)
    {
        // This check runs before the permission check, so a token without the MCP scope gets the
        // scope message even when the user also lacks DataQueueDetailsRead.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.DataQueueDetailsRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"DataQueueDetailsRead permission is required."));
        var items = await _mcpRepository.ListDataQueueItemsByQueueAsync(queueId);

        return JsonSerializer.Serialize(items);
    }

    [McpServerResource(UriTemplate = "rpa://data-queue-items/{id}",
         Name = "data-queue-item-by-id", Title = "Data queue item details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific data queue item by its ID.\n" +
        "Includes the full item payload, processing status, timing, error details, and SLA tracking.")]
    public async Task<string> GetDataQueueItemById(
        [Description("The ID of the data queue item to retrieve")]
        long id)
    {
        // This handler uses the same DataQueueDetailsRead permission as the list, not the
        // DataQueueRead permission that guards the queues themselves.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.DataQueueDetailsRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"DataQueueDetailsRead permission is required."));
        var item = await _mcpRepository.GetDataQueueItemByIdAsync(id);

        if (item is null)
            return JsonSerializer.Serialize(new ErrorResponse<string>($"Data queue item with ID {id} not found."));

        return JsonSerializer.Serialize(item);
    }
}
