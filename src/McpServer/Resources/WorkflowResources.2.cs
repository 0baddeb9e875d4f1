/*
 * Serves workflow schemas as MCP resources, either listing all schemas or returning one by schema
 * ID. Both handlers apply the MCP scope check and then the WorkflowRead permission check before
 * calling the repository, and both reply with JSON strings whether they succeed or refuse.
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
    "Resource for querying Workflows (business process schemas).\n" +
    "Workflows describe available business processes that can be launched.\n" +
    "Use this resource to find the workflow schema ID needed by workflow tools.")]
public class WorkflowResources
{
    private readonly IMcpRepository _mcpRepository;
    private readonly IMasterUser _masterUser;

    public WorkflowResources(IMcpRepository mcpRepository, IMasterUser masterUser)
    {
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
    }

    /// <summary>
    /// The Description names LaunchWorkflow, GetWorkflowStatus and StopWorkflow as the users of the
    /// schema IDs listed here; this class only reads data and never launches or stops anything.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://workflows",
         Name = "workflows-list", Title = "List of all available Workflows", MimeType = "application/json")]
    [Description("Returns a JSON array of all workflow schemas with their IDs, names, and descriptions.\n\n" +
        "Use the workflow schema ID from this list with workflow tools:\n" +
        "- LaunchWorkflow      — start a workflow asynchronously\n" +
        "- GetWorkflowStatus   — check the latest execution status (result, timing)\n" +
        "- StopWorkflow        — cancel a currently running workflow")]
    public async Task<string> ListWorkflows()
    {
        // A token missing the MCP scope is refused before any permission check or data access
        // takes place.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));

        if (!await _masterUser.HasPermissionAsync(PermissionEnum.WorkflowRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"WorkflowRead permission is required."));
        // This line runs only after both checks pass, and the repository output is serialized
        // unchanged.
        var workflows = await _mcpRepository.ListWorkflowsAsync();

        return JsonSerializer.Serialize(workflows);
    }

    [McpServerResource(UriTemplate = "rpa://workflows/{id}",
         Name = "workflow-by-id", Title = "Workflow details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific workflow by its schema ID,\n" +
        "including name and description.")]
    public async Task<string> GetWorkflowById(
        [Description("The ID of the workflow schema to retrieve")]
        long id)
    {
        // Reading a single workflow reuses WorkflowRead rather than requiring a separate details
        // permission.
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.WorkflowRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"WorkflowRead permission is required."));
        var workflow = await _mcpRepository.GetWorkflowByIdAsync(id);

        if (workflow is null)
            return JsonSerializer.Serialize(new ErrorResponse<string>($"Workflow with ID {id} not found."));

        // A workflow that is found is serialized as the repository returned it, with no extra
        // wrapping.
        return JsonSerializer.Serialize(workflow);
    }
}
