namespace EVVIVIO.Master.Contracts.Responses.V2.Workflows;

/// <summary>
/// The workflows of a list request.
/// </summary>
public record WorkflowListResponse(List<WorkflowListResponseItem> Items);
