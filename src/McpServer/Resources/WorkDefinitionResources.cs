using System.ComponentModel;
using System.Text.Json;
using Master.McpServer.Data;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;

namespace Master.McpServer.Resources;

/// <summary>
/// Resource for querying Tasks (Work definitions).
/// Work definitions describe available RPA tasks that can be launched as work items.
/// Use this resource to find the work definition ID needed by work item tools.
/// </summary>
[McpServerResourceType]
[Description("Resource for querying Tasks (Work definitions).\r\nWork definitions describe available RPA tasks that can be launched as work items.\r\nUse this resource to find the work definition ID needed by work item tools.")]
public class WorkDefinitionResources(IMcpRepository mcpRepository, IMasterUser masterUser)
{
    /// <summary>
    /// Lists all available work definitions as a JSON array.
    /// Use this to discover available Tasks and get their IDs for launching work items.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://work-definitions", Name = "work-definitions-list", Title = "List of all available Tasks (Work definitions)", MimeType = "application/json")]
    [Description("Returns a JSON array of all work definitions with their IDs, names, and descriptions.\r\n\r\nUse the work definition ID from this list with work item tools:\r\n- LaunchWorkItem          — start a work item and receive its workItemId\r\n- GetWorkItemStatus       — check the latest work item status for this definition\r\n- GetWorkItemStatusById   — check the status of a specific work item by the ID returned from LaunchWorkItem\r\n- StopWork                — hard-stop all running work items for this definition\r\n- SoftStopWork            — gracefully stop after the current step completes\r\n- StopWorkItem            — hard-stop a specific work item by its ID\r\n- CancelWorkItem          — cancel a pending (not yet started) work item")]
    public async Task<string> ListWorkDefinitions()
    {
        // The scope check runs first. A token without the MCP scope is refused even if the user
        // holds WorkDefinitionRead, and the permission lookup is skipped.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        // WorkDefinitionRead covers both the list and the single lookup. There is no narrower
        // permission for either.
        if (!await masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead))
        {
            return JsonSerializer.Serialize(new { Error = "WorkDefinitionRead permission is required." });
        }

        var workDefinitions = await mcpRepository.ListWorkDefinitionsAsync();

        // The IDs in this list are the work definition IDs that the launch, status and stop tools
        // named in the description take.
        return JsonSerializer.Serialize(workDefinitions);
    }

    /// <summary>
    /// Gets details about a specific work definition by its ID.
    /// </summary>
    /// <param name="id">The ID of the work definition to retrieve</param>
    [McpServerResource(UriTemplate = "rpa://work-definitions/{id}", Name = "work-definition-by-id", Title = "Work definition details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific work definition by its ID,\r\nincluding name and description.")]
    public async Task<string> GetWorkDefinitionById([Description("The ID of the work definition to retrieve")] long id)
    {
        // This uses the same scope-then-permission order as ListWorkDefinitions. Keep the two
        // methods in step.
        if (!masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new { Error = "Provided token is not authorized to access MCP scope." });
        }

        if (!await masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead))
        {
            return JsonSerializer.Serialize(new { Error = "WorkDefinitionRead permission is required." });
        }

        var workDefinition = await mcpRepository.GetWorkDefinitionByIdAsync(id);
        // A missing definition is reported as an error object naming the ID instead of serializing
        // null, e.g. {"Error":"Work definition with ID 3 not found."}.
        if (workDefinition is null)
        {
            return JsonSerializer.Serialize(new { Error = $"Work definition with ID {id} not found." });
        }

        return JsonSerializer.Serialize(workDefinition);
    }
}
