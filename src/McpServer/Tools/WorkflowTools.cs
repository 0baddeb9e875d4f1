/*
 * Exposes workflow (business process) launch, stop and status as MCP tools. Each tool first
 * requires the Mcp token scope and then WorkflowExecute or WorkflowRead. Refusals and results are
 * returned as serialized JSON strings. Launching goes through a per-schema cancellation token
 * source from the user cache service, which admits one launch at a time per schema ID; the run is
 * then handed to IWorkflowListService. Status reads come from IMcpRepository.
 */
using System.ComponentModel;
using System.Text.Json;
using ModelContextProtocol.Server;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Results;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Master.McpServer.Data;
using Master.McpServer.Models;

namespace Master.McpServer.Tools;

[McpServerToolType]
[Description("Tools for managing workflows (business processes). Allows launching, stopping, and checking status of workflows.")]
public class WorkflowTools
{
    /// <summary>
    /// Injected services; the cache service is used only by LaunchWorkflow to obtain the run's
    /// cancellation source.
    /// </summary>
    private IWorkflowListService _workflowListService;
    private IMcpRepository _mcpRepository;
    private IMasterUser _masterUser;
    private IMasterUserCacheService _masterUserCacheService;

    public WorkflowTools(IWorkflowListService workflowListService, IMcpRepository mcpRepository, IMasterUser masterUser, IMasterUserCacheService masterUserCacheService)
    {
        _workflowListService = workflowListService;
        _mcpRepository = mcpRepository;
        _masterUser = masterUser;
        _masterUserCacheService = masterUserCacheService;
    }
    
    /// <summary>
    /// Starts a workflow run and replies as soon as it is started, without waiting for the run to
    /// finish.
    /// </summary>
    [McpServerTool]
    [Description("Launches a workflow (business process) by its schema ID. The workflow runs asynchronously — use GetWorkflowStatus to check progress.")]
    public async Task<string> LaunchWorkflow(
        [Description("The ID of the workflow schema to launch")] long workflowSchemaId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkflowExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkflowExecute permission is required."));
        }

        // A null result means a cancellation source is already registered for this schema ID, so
        // the launch is refused. For example, two launches of schema 7 in a row give "already
        // running" on the second.
        var cts = await _masterUserCacheService.TryToAddWorkflowCancellationTokenAsync(workflowSchemaId);
        if (cts == null)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>($"Workflow {workflowSchemaId} is already running."));
        }

        // The returned task is not awaited, so this method returns right after the run starts. The
        // run gets cts.Token and an empty parameter list, and is tagged as an MCP start.
        _workflowListService.RunWorkflowAsync(
            workflowSchemaId,
            WorkflowStartTypes.LaunchFromMcp,
            new List<ActivityParameter>(),
            cts.Token);
        
        // Success here means only that the run was started; its progress has to be read through
        // GetWorkflowStatus.
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Workflow {workflowSchemaId} started successfully."));
    }
    
    /// <summary>
    /// Reads the latest recorded run of the schema; a null result, meaning there is no history,
    /// becomes a message instead of an object.
    /// </summary>
    [McpServerTool]
    [Description("Gets the current execution status of the latest run of a workflow by its schema ID. Returns status, timing, and any comments.")]
    public async Task<string> GetWorkflowStatus(
        [Description("The ID of the workflow schema to check the latest execution status for")] long workflowSchemaId,
        CancellationToken cancellationToken)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkflowRead);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkflowRead permission is required."));
        }

        var status = await _mcpRepository.GetLatestWorkflowStatusAsync(workflowSchemaId);
        if (status == null)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>($"No execution history found for workflow {workflowSchemaId}."));
        }
        
        return JsonSerializer.Serialize(status);
    }
    
    /// <summary>
    /// Requires WorkflowExecute, the same permission as launching, not WorkflowRead.
    /// </summary>
    [McpServerTool]
    [Description("Stops a currently running workflow. If the workflow is in progress, it will be cancelled.")]
    public async Task<string> StopWorkflow(
        [Description("The ID of the workflow schema to stop")] long workflowSchemaId)
    {
        var tokenScopes = _masterUser.GetUserTokenScopes();
        if (!tokenScopes.Contains(PatScope.Mcp))
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("Provided token is not authorized to access MCP scope."));
        }

        var hasPermission = await _masterUser.HasPermissionAsync(PermissionEnum.WorkflowExecute);
        if (!hasPermission)
        {
            return JsonSerializer.Serialize(new OperationStatus<string>("WorkflowExecute permission is required."));
        }

        // The success message is returned whenever StopWorkflowAsync completes without throwing.
        await _workflowListService.StopWorkflowAsync(workflowSchemaId, true);
        return JsonSerializer.Serialize(new OperationSuccess<string>($"Workflow {workflowSchemaId} stopped successfully."));
    }
}
