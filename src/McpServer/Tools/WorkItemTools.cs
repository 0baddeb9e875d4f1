/*
 * Exposes RPA work item operations as MCP tools that launch work items, stop or soft-stop them,
 * cancel them and report their status. Every tool runs the same guard sequence before doing
 * anything: the caller's token must carry the Mcp scope, and then the user must hold a permission.
 * Launch, stop and cancel need WorkDefinitionExecute, and the status tools need
 * WorkDefinitionRead. Actions go through IUserWorksService and status reads go through
 * IMcpRepository. Every outcome, refusals included, comes back as a JSON string rather than an
 * exception, and LaunchWorkItem returns the work item ID that GetWorkItemStatusById accepts.
 */
using System.ComponentModel;
using System.Text.Json;
using ModelContextProtocol.Server;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Results;
using Master.McpServer.Data;
using Master.McpServer.Models;

namespace Master.McpServer.Tools;

[McpServerToolType]
[Description("Tools for managing RPA work items (tasks). Allows launching, stopping, and checking status of work items.")]
public class WorkItemTools
{
    /// <summary>
    /// Injected collaborators; the class keeps no other state, so one call never affects another.
    /// </summary>
    private IUserWorksService _userWorksService;
    private IMcpRepository _mcpRepository;
    private IMasterUser _masterUser;

    /// <summary>
    /// All three services are required by every tool: the user for guards, and the two services for
    /// actions and reads.
    /// </summary>
    public WorkItemTools(IUserWorksService userWorksService, IMcpRepository mcpRepository, IMasterUser masterUser)
    {
        _userWorksService = userWorksService;
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
    }
    
    /// <summary>
    /// Builds a launch request from the definition ID alone and returns the service's start result
    /// as JSON.
    /// </summary>
    [McpServerTool]
    [Description("Launches a work item (RPA task) by its work definition ID. Returns the launch status and the assigned work item ID. The work item will be sent to an available agent for execution.")]
    public async Task<string> LaunchWorkItem(
        [Description("The ID of the work definition to launch")] long workDefinitionId,
        CancellationToken cancellationToken)
    {
        // The scope check runs before the permission lookup, so a token without the Mcp scope is
        // refused even when its user holds WorkDefinitionExecute.
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            // Refusals are serialized OperationStatus<string> objects carrying only a message; the
            // MCP client sees them as ordinary tool output.
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionExecute permission is required."));
        }

        // Only the definition ID comes from the caller; the start type and ValidateResources flag
        // are fixed for every MCP launch.
        var launchModel = new WorkLaunchModel
        {
            WorkDefinitionId = workDefinitionId,
            StartType = StartType.LaunchFromApi,
            ValidateResources = true
        };

        // The cancellation token is forwarded, so a cancelled tool call can abort the start
        // request.
        var result = await _userWorksService.StartWorkAsync(launchModel, cancellationToken);

        // The status is sent both as its enum name and as its description text, and the ID of the
        // new work item is included. A start that the service reports as unsuccessful is still
        // returned in this shape, so callers must read the status rather than assume success.
        var response = new McpWorkItemLaunchResult(
            result.WorkItemStartStatus.ToString(),
            result.WorkItemStartStatus.GetDescription(),
            result.WorkItemId);

        return JsonSerializer.Serialize(response);
    }
    
    /// <summary>
    /// Reports on the most recent work item of a definition, not on a specific run; use
    /// GetWorkItemStatusById to follow one launch.
    /// </summary>
    [McpServerTool]
    [Description("Gets the current execution status of the latest work item for a given work definition. Returns status, timing, and result information.")]
    public async Task<string> GetWorkItemStatus(
        [Description("The ID of the work definition to check the latest work item status for")] long workDefinitionId,
        CancellationToken cancellationToken)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        // Reading status needs only WorkDefinitionRead, unlike the actions, which need
        // WorkDefinitionExecute.
        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionRead permission is required."));
        }

        var status = await _mcpRepository.GetLatestWorkItemStatusAsync(workDefinitionId);
        // A null result means the definition has no work items yet; it is reported as a message
        // rather than an empty object.
        if (status == null)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>($"No work items found for work definition {workDefinitionId}."));
        }
        
        return JsonSerializer.Serialize(status);
    }

    /// <summary>
    /// Looks up one work item by the ID that LaunchWorkItem returned, so a later run of the same
    /// definition does not hide it.
    /// </summary>
    [McpServerTool]
    [Description("Gets the execution status of a specific work item by its ID. Use the workItemId returned by LaunchWorkItem to track that exact run, rather than the latest run for the definition.")]
    public async Task<string> GetWorkItemStatusById(
        [Description("The ID of the work item to check")] long workItemId,
        CancellationToken cancellationToken)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionRead);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionRead permission is required."));
        }

        // A null result is reported as not found, whether the ID never existed or the repository
        // returns nothing for it.
        var status = await _mcpRepository.GetWorkItemStatusByIdAsync(workItemId);
        if (status == null)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>($"Work item with ID {workItemId} not found."));
        }

        return JsonSerializer.Serialize(status);
    }

    /// <summary>
    /// Stops every running work item of the definition. The success text is returned whenever
    /// StopAsync completes without throwing, and it does not say how many items were affected.
    /// </summary>
    [McpServerTool]
    [Description("Stops all running work items for a work definition (hard stop). The agent will terminate the task immediately.")]
    public async Task<string> StopWork(
        [Description("The ID of the work definition to stop")] long workDefinitionId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionExecute permission is required."));
        }

        // Any exception from the service propagates out of the tool instead of becoming an
        // OperationStatus message.
        await _userWorksService.StopAsync(workDefinitionId);
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Work definition {workDefinitionId} stopped successfully."));
    }
    
    /// <summary>
    /// Stops only the given work item, leaving other runs of its definition untouched.
    /// </summary>
    [McpServerTool]
    [Description("Stops a specific running work item by its ID (hard stop). The agent will terminate the task immediately.")]
    public async Task<string> StopWorkItem(
        [Description("The ID of the work item to stop")] long workItemId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionExecute permission is required."));
        }

        await _userWorksService.StopWorkItemAsync(workItemId);
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Work item {workItemId} stopped successfully."));
    }

    /// <summary>
    /// Sends a soft stop signal, as opposed to StopWork's hard stop; the reply confirms only that
    /// the signal was sent, not that the tasks have ended.
    /// </summary>
    [McpServerTool]
    [Description("Sends a soft stop signal to a work definition. Running tasks will finish their current step and then stop gracefully.")]
    public async Task<string> SoftStopWork(
        [Description("The ID of the work definition to soft-stop")] long workDefinitionId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionExecute permission is required."));
        }

        await _userWorksService.SoftStopWorkAsync(workDefinitionId);
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Soft stop signal sent for work definition {workDefinitionId}."));
    }

    /// <summary>
    /// Cancels a queued work item. The guards and reply are the same as for the stop tools, with
    /// the outcome decided by CancelWorkItemAsync.
    /// </summary>
    [McpServerTool]
    [Description("Cancels a pending (not yet started) work item that is waiting in the queue.")]
    public async Task<string> CancelWorkItem(
        [Description("The ID of the work item to cancel")] long workItemId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkDefinitionExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkDefinitionExecute permission is required."));
        }

        await _userWorksService.CancelWorkItemAsync(workItemId);
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Work item {workItemId} cancelled successfully."));
    }
}
