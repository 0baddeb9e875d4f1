/*
 * Serves data queue configuration as two read-only MCP resources: the full list and one queue by
 * ID. Both are guarded first by the MCP token scope and then by the DataQueueRead permission.
 * Results and error responses are both serialized to JSON strings, so a refused or unknown request
 * still returns a body rather than throwing.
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
    "Resource for querying Data Queues.\n" +
    "Data queues are named processing pipelines that hold data queue items (units of work).\n\n" +
    "Typical workflow:\n" +
    "1. Read rpa://data-queues to discover available queues and get their IDs.\n" +
    "2. Read rpa://data-queues/{queueId}/items to list all items in a queue.\n" +
    "3. Read rpa://data-queue-items/{id} to get details of a specific item.")]
public class DataQueueResources
{
    private readonly IMcpRepository _mcpRepository;
    private readonly IMasterUser _masterUser;

    public DataQueueResources(IMcpRepository mcpRepository, IMasterUser masterUser)
    {
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
    }

    /// <summary>
    /// This template has no variable, so the handler takes no parameters and returns every queue
    /// the repository gives back.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://data-queues",
         Name = "data-queues-list", Title = "List of all available Data Queues", MimeType = "application/json")]
    [Description("Returns a JSON array of all data queues with their IDs, names, descriptions, and configuration.\n\n" +
        "Use the queue ID from this list with related resources:\n" +
        "- rpa://data-queues/{queueId}/items  — list all items in a specific queue\n" +
        "- rpa://data-queue-items/{id}        — get a single item by its ID")]
    public async Task<string> ListDataQueues()
    {
        // The scope is checked first, and a token without it never reaches the awaited permission
        // lookup.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.DataQueueRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"DataQueueRead permission is required."));
        var queues = await _mcpRepository.ListDataQueuesAsync();

        return JsonSerializer.Serialize(queues);
    }

    [McpServerResource(UriTemplate = "rpa://data-queues/{id}",
         Name = "data-queue-by-id", Title = "Data queue details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific data queue by its ID,\n" +
        "including name, description, processing time limits, retry policy, SLA, and access group.")]
    public async Task<string> GetDataQueueById(
        [Description("The ID of the data queue to retrieve")]
        long id)
    {
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.DataQueueRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"DataQueueRead permission is required."));
        // This line is reached only after both checks pass, so a refused caller causes no
        // repository query.
        var queue = await _mcpRepository.GetDataQueueByIdAsync(id);

        if (queue is null)
            return JsonSerializer.Serialize(new ErrorResponse<string>($"Data queue with ID {id} not found."));

        return JsonSerializer.Serialize(queue);
    }
}
