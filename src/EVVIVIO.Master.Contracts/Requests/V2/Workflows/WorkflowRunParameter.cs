namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// Type of a value given to a workflow run; Recipients stands for the request's recipient list.
/// </summary>
public enum WorkflowRunParameter
{
    Text,
    Number,
    Boolean,
    DateTime,
    Recipients,
}
