using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public record WorkflowListItem
{
    public long Id { get; init; }
    public string Name { get; init; }
    public string Description { get; init; }
    public WorkflowStatuses Status { get; init; }
}
