using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;

/// <summary>
/// A request to start a work definition.
/// </summary>
public class WorkLaunchModel
{
    public long WorkDefinitionId { get; set; }

    public StartType StartType { get; set; }

    /// <summary>
    /// Check licences and agents before the work item is queued.
    /// </summary>
    public bool ValidateResources { get; set; }

    public ParamsForSend? SentParameters { get; set; }

    public long? WorkflowSchemaId { get; set; }

    public Guid WorkflowSchemaBlockId { get; set; }

    /// <summary>
    /// The user the start is made for; the current user when not set.
    /// </summary>
    public IMasterUser? User { get; set; }
}
