namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// A named value given to a workflow run, as text in the form of its type.
/// </summary>
public class WorkflowRunParameterApiItem
{
    public string Name { get; set; } = null!;

    public WorkflowRunParameter Type { get; set; }

    public string? Value { get; set; }
}
