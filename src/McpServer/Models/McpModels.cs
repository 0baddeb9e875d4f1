using System.ComponentModel;

namespace Master.McpServer.Models;

// ─── Generic ────────────────────────────────────────────────────────────────
[Description("An unauthorized response. Contains the reason why the user's token is not authorized to use the MCP.")]
public record UnauthorizedResponse(
    [property: Description("The reason the token was not authorized")] string Reason);

// ─── Shared / Reusable ────────────────────────────────────────────────────────
/// <summary>Represents a result from an MCP tool operation.</summary>
[Description("Result of an MCP operation. Display the Message to the user to communicate the result.")]
public record McpToolResult(
    [property: Description("True if the operation succeeded, false if it failed")] bool Success,
    [property: Description("Human-readable description of the result or error reason")] string Message);

/// <summary>Basic work item information returned after launching a work item.</summary>
[Description("A work item (task execution instance). Contains the work item ID and descriptive metadata.")]
public record McpWorkItem(
    [property: Description("Unique identifier of the work item")] long WorkItemId,
    [property: Description("Optional name of the work item")] string? Name,
    [property: Description("Optional short description of the work item")] string? Description);

// ─── Scheduled Tasks ─────────────────────────────────────────────────────────
[Description("A scheduled task. Contains the task ID, name, description, CRON trigger definition, and optional next execution time.")]
public record ScheduledTask(
    [property: Description("Unique identifier of the scheduled task")] long Id,
    [property: Description("Name of the scheduled task")] string? Name,
    [property: Description("Optional description of the scheduled task")] string? Description,
    [property: Description("CRON trigger expression defining when the task runs")] string CronTriger,
    [property: Description("Timestamp of the next scheduled execution, if available")] DateTime? NextRun);

// ─── Resources ───────────────────────────────────────────────────────────────
/// <summary>Represents a named RPA parameter descriptor.</summary>
[Description("An RPA parameter. Contains the unique key, type index (S=Text, C=SecureData, B=Credential), and value. The value is masked for Secure and Credential types.")]
public record McpRpaParameter(
    [property: Description("Unique key identifying the parameter")] string Key,
    [property: Description("Parameter type: S = Text, C = SecureData, B = Credential")] string TypeIndex,
    [property: Description("Parameter value. Masked as ****** for Secure and Credential type parameters")] string Value);

/// <summary>Represents a workflow schema descriptor.</summary>
[Description("A workflow schema. Contains the schema ID, name, and description.")]
public record McpWorkflowSchema(
    [property: Description("Unique identifier of the workflow schema")] long Id,
    [property: Description("Display name of the workflow schema")] string Name,
    [property: Description("Optional description of the workflow's purpose")] string? Description);

/// <summary>Represents a work definition descriptor.</summary>
[Description("A work definition. Contains the work definition ID, name, and description. Task = step-by-step process step; Process = container for other Tasks and Processes.")]
public record McpWorkDefinition(
    [property: Description("Unique identifier of the work definition")] long Id,
    [property: Description("Display name of the work definition")] string Name,
    [property: Description("Optional description of what the work definition does")] string? Description);
