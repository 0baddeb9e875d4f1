/*
 * Defines immutable positional records for work definitions, workflow schemas, work item launch
 * results and the run status of work items and workflows. Each type and each property carries a
 * Description attribute. The `property:` target places that text on the generated property rather
 * than on the constructor parameter. Statuses are carried as strings, not enums.
 */
using System.ComponentModel;

namespace Master.McpServer.Models;

/// <summary>
/// Records compare by value across all four members, so two instances with the same Id but
/// different names are not equal.
/// </summary>
[Description("A work definition (RPA task template). Contains identifying information used to launch, stop, or check status of work items.")]
public record McpWorkDefinition(
	[property: Description("Unique identifier of the work definition. Use this ID with work item tools to launch, stop, or check status.")]
	long Id,
	[property: Description("Human-readable name of the work definition")]
	string Name,
	[property: Description("Detailed description of what this work definition does")]
	string? Description,
	[property: Description("Name of the access group this work definition belongs to, or null if not restricted")]
	string? AccessGroupName
);

/// <summary>
/// Has the same four members as McpWorkDefinition but is a separate type, so one cannot be passed
/// where the other is expected even though both Ids are long.
/// </summary>
[Description("A workflow schema (business process template). Contains identifying information used to launch, stop, or check status of workflows.")]
public record McpWorkflowSchema(
	[property: Description("Unique identifier of the workflow schema. Use this ID with workflow tools to launch, stop, or check status.")]
	long Id,
	[property: Description("Human-readable name of the workflow")]
	string Name,
	[property: Description("Detailed description of what this workflow does")]
	string? Description,
	[property: Description("Name of the access group this workflow schema belongs to, or null if not restricted")]
	string? AccessGroupName
);

/// <summary>
/// WorkItemId is nullable so a result can be built without an ID, and Status holds the launch code
/// as text, so callers compare strings such as Success.
/// </summary>
[Description("Result of launching a Task (Work item). Contains launch status, human-readable description, and the assigned work item ID if successful.")]
public record McpWorkItemLaunchResult(
	[property: Description("Launch status code (e.g. Success, AgentIsBusy, InvalidParameters)")]
	string Status,
	[property: Description("Human-readable description of the launch result")]
	string? Description,
	[property: Description("The ID of the created work item, if the launch was successful")]
	long? WorkItemId
);

/// <summary>
/// WorkDefinitionId ties the status back to the McpWorkDefinition whose Id it holds; StartTime,
/// EndTime and ExecutionResult are nullable for runs that have not started or finished.
/// </summary>
[Description("Current execution status of a Task (Work item). Contains status, timing, and result information.")]
public record McpWorkItemStatus(
	[property: Description("Unique identifier of the work item")]
	long WorkItemId,
	[property: Description("Identifier of the work definition this item belongs to")]
	long WorkDefinitionId,
	[property: Description("Current execution status (New, InProgress, Succeed, Failed, Canceled, Stopped, Disconnected, TimedOut, NoVacantLicense)")]
	string Status,
	[property: Description("When the work item execution started (null if not started yet)")]
	DateTime? StartTime,
	[property: Description("When the work item execution ended (null if still running)")]
	DateTime? EndTime,
	[property: Description("Execution result or error message (null if not completed yet)")]
	string? ExecutionResult
);

/// <summary>
/// Holds no run identifier, only WorkflowSchemaId, so an instance reports on a schema rather than
/// naming a distinct run.
/// </summary>
[Description("Current execution status of a Workflow (business process). Contains status, timing, and comment information.")]
public record McpWorkflowStatus(
	[property: Description("Identifier of the workflow schema")]
	long WorkflowSchemaId,
	[property: Description("Current execution status (NotActive, InProgress, Succeed, Failed, Canceled, TimedOut)")]
	string Status,
	[property: Description("When the workflow execution started (null if never started)")]
	DateTime? StartTime,
	[property: Description("When the workflow execution ended (null if still running)")]
	DateTime? EndTime,
	[property: Description("Status comment or error message")]
	string? Comment
);
