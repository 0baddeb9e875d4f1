using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Store.WorkflowGridUseCase;

/// <summary>
/// Messages of the workflow list: create, fetch, delete and stop workflows.
/// </summary>
public class WorkflowGridActions
{
    public record CreateWorkflowAction(string Name, string Description);

    public record CreateWorkflowResultAction(long Id);

    public record FetchWorkflows;

    public record FetchWorkflowsResult(IReadOnlyList<WorkflowListItem> Workflows);

    public record DeleteWorkflowAction(long Id);

    public record StopWorkflowAction(long Id);
}
