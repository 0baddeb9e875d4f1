using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;

/// <summary>
/// A workflow schema as the designer edits it.
/// </summary>
public abstract record WorkflowModel : IRestrictedEntity
{
    public string Name { get; set; }
    public string Description { get; set; }
    public long? AccessGroupId { get; set; }
    public ActivitySequenceModel ActivitySequence { get; set; }
    public WorkflowStatuses? LastStatus { get; set; }
}
