/*
 * Read-only data access for MCP server models: workflows, work definitions, parameters, latest
 * statuses, data queues and their items.
 */
using Master.McpServer.Models;

namespace Master.McpServer.Data;

public interface IMcpRepository
{
    Task<McpWorkflowSchema[]> ListWorkflowsAsync();
    /// <summary>
    /// Single lookups return a nullable result, so callers must handle null when no record matches
    /// the id, while list methods return arrays.
    /// </summary>
    Task<McpWorkflowSchema?> GetWorkflowByIdAsync(long id);
    
    Task<McpWorkDefinition[]> ListWorkDefinitionsAsync();
    Task<McpWorkDefinition?> GetWorkDefinitionByIdAsync(long id);

    Task<McpRpaParameter[]> ListParametersAsync();

    /// <summary>
    /// Keyed by workflow schema id, and yields only the latest status or null.
    /// </summary>
    Task<McpWorkflowStatus?> GetLatestWorkflowStatusAsync(long workflowSchemaId);
    Task<McpWorkItemStatus?> GetLatestWorkItemStatusAsync(long workDefinitionId);
    
    /// <summary>
    /// Takes a work item id, unlike the lookup above, which takes a work definition id.
    /// </summary>
    Task<McpWorkItemStatus?> GetWorkItemStatusByIdAsync(long workItemId);

    Task<McpDataQueue[]> ListDataQueuesAsync();
    Task<McpDataQueue?> GetDataQueueByIdAsync(long id);
    /// <summary>
    /// Lists only the items that belong to the given queue id.
    /// </summary>
    Task<McpDataQueueItem[]> ListDataQueueItemsByQueueAsync(long queueId);
    Task<McpDataQueueItem?> GetDataQueueItemByIdAsync(long id);
}
