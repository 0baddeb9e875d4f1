using System.ComponentModel;
using System.Text.Json;
using Master.McpServer.Data;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

/// <summary>
/// Resource for querying Workflows (business process schemas).
/// Workflows describe available business processes that can be launched.
/// Use this resource to find the workflow schema ID needed by workflow tools.
/// </summary>
[McpServerResourceType]
[Description("Resource for querying Workflows (business process schemas).\r\nWorkflows describe available business processes that can be launched.\r\nUse this resource to find the workflow schema ID needed by workflow tools.")]
public class WorkflowResources(IMcpRepository mcpRepository, IMasterUser masterUser)
{
    /// <summary>
    /// Lists all available workflow schemas as a JSON array.
    /// Use this to discover available Workflows and get their IDs for launching.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://workflows", Name = "workflows-list", Title = "List of all available Workflows", MimeType = "application/json")]
    [Description("Returns a JSON array of all workflow schemas with their IDs, names, and descriptions.\r\n\r\nUse the workflow schema ID from this list with workflow tools:\r\n- LaunchWorkflow      — start a workflow asynchronously\r\n- GetWorkflowStatus   — check the latest execution status (result, timing)\r\n- StopWorkflow        — cancel a currently running workflow")]
    public async Task<string> ListWorkflows()
    {
        // Scope comes before permission. A token without the MCP scope is refused regardless of
        // the user's rights, and no permission query is made.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        // WorkflowRead guards both the list and the single-schema lookup.
        if (!await masterUser.HasPermissionAsync(PermissionEnum.WorkflowRead))
        {
            return JsonSerializer.Serialize(new { Error = "WorkflowRead permission is required." });
        }

        var workflows = await mcpRepository.ListWorkflowsAsync();

        // These schema IDs are what LaunchWorkflow, GetWorkflowStatus and StopWorkflow expect.
        return JsonSerializer.Serialize(workflows);
    }

    /// <summary>
    /// Gets details about a specific workflow by its schema ID.
    /// </summary>
    /// <param name="id">The ID of the workflow schema to retrieve</param>
    [McpServerResource(UriTemplate = "rpa://workflows/{id}", Name = "workflow-by-id", Title = "Workflow details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific workflow by its schema ID,\r\nincluding name and description.")]
    public async Task<string> GetWorkflowById([Description("The ID of the workflow schema to retrieve")] long id)
    {
        // This uses the same scope-then-permission order as ListWorkflows.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        if (!await masterUser.HasPermissionAsync(PermissionEnum.WorkflowRead))
        {
            return JsonSerializer.Serialize(new { Error = "WorkflowRead permission is required." });
        }

        var workflow = await mcpRepository.GetWorkflowByIdAsync(id);
        // Without this check an unknown ID would produce the JSON literal null. The reply names
        // the ID instead, e.g. {"Error":"Workflow with ID 5 not found."}.
        if (workflow is null)
        {
            return JsonSerializer.Serialize(new { Error = $"Workflow with ID {id} not found." });
        }

        return JsonSerializer.Serialize(workflow);
    }
}
