/*
 * Exposes work definitions, the launchable RPA tasks, as MCP resources: a list of all definitions
 * and one definition by ID. Each handler first requires the MCP token scope, then the
 * WorkDefinitionRead permission, and then queries the repository and serializes the result to
 * JSON. Denials and missing IDs are returned as serialized ErrorResponse objects, so callers get a
 * JSON body in those cases as well.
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
    "Resource for querying Tasks (Work definitions).\n" +
    "Work definitions describe available RPA tasks that can be launched as work items.\n" +
    "Use this resource to find the work definition ID needed by work item tools.")]
public class WorkDefinitionResources
{
    private readonly IMcpRepository _mcpRepository;
    private readonly IMasterUser _masterUser;

    public WorkDefinitionResources(IMcpRepository mcpRepository, IMasterUser masterUser)
    {
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
    }

    /// <summary>
    /// The Description names the work item tools that take the returned IDs, so a client reading
    /// this resource knows where to use them; this class never invokes those tools itself.
    /// </summary>
    [McpServerResource(UriTemplate = "rpa://work-definitions",
         Name = "work-definitions-list", Title = "List of all available Tasks (Work definitions)", MimeType = "application/json")]
    [Description("Returns a JSON array of all work definitions with their IDs, names, and descriptions.\n\n" +
        "Use the work definition ID from this list with work item tools:\n" +
        "- LaunchWorkItem          — start a work item and receive its workItemId\n" +
        "- GetWorkItemStatus       — check the latest work item status for this definition\n" +
        "- GetWorkItemStatusById   — check the status of a specific work item by the ID returned from LaunchWorkItem\n" +
        "- StopWork                — hard-stop all running work items for this definition\n" +
        "- SoftStopWork            — gracefully stop after the current step completes\n" +
        "- StopWorkItem            — hard-stop a specific work item by its ID\n" +
        "- CancelWorkItem          — cancel a pending (not yet started) work item")]
    public async Task<string> ListWorkDefinitions()
    {
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        // The scope test runs first and synchronously, so a token that fails it never reaches this
        // awaited permission lookup.
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"WorkDefinitionRead permission is required."));
        // The repository result is serialized without filtering or reshaping.
        var workDefinitions = await _mcpRepository.ListWorkDefinitionsAsync();

        return JsonSerializer.Serialize(workDefinitions);
    }

    [McpServerResource(UriTemplate = "rpa://work-definitions/{id}",
         Name = "work-definition-by-id", Title = "Work definition details by ID", MimeType = "application/json")]
    [Description("Returns detailed information about a specific work definition by its ID,\n" +
        "including name and description.")]
    public async Task<string> GetWorkDefinitionById(
        [Description("The ID of the work definition to retrieve")]
        long id)
    {
        if (!_masterUser.GetUserTokenScopes().Contains(PatScope.Mcp))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>("Provided token is not authorized to access MCP scope."));
        // Reading a single definition requires the same WorkDefinitionRead permission as listing
        // them all.
        if (!await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead))
            return JsonSerializer.Serialize(
                new ErrorResponse<string>($"WorkDefinitionRead permission is required."));
        var workDefinition = await _mcpRepository.GetWorkDefinitionByIdAsync(id);

        // A null lookup becomes an error body; for ID 15 the text reads "Work definition with ID
        // 15 not found."
        if (workDefinition is null)
            return JsonSerializer.Serialize(new ErrorResponse<string>($"Work definition with ID {id} not found."));

        return JsonSerializer.Serialize(workDefinition);
    }
}
