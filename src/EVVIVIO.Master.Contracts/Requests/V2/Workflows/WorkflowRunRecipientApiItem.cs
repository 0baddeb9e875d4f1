namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// A recipient of a workflow run: a user, a group or a role (Type) and its id or name (Value).
/// </summary>
public class WorkflowRunRecipientApiItem
{
    public string Type { get; set; } = null!;

    public string? Value { get; set; }
}
