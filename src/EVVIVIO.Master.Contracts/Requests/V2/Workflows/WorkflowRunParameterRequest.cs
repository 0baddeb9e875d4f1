namespace EVVIVIO.Master.Contracts.Requests.V2.Workflows;

/// <summary>
/// The values and recipients given to a workflow run.
/// </summary>
public class WorkflowRunParameterRequest
{
    public List<WorkflowRunParameterApiItem> Parameters { get; set; } = [];

    public List<WorkflowRunRecipientApiItem> Recipients { get; set; } = [];
}
