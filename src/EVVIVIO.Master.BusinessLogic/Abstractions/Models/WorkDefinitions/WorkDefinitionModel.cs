using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;

/// <summary>
/// A work definition as it is created, changed and read through the service.
/// </summary>
public class WorkDefinitionModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long ProjectId { get; set; }

    /// <summary>
    /// The project version to run; null for the latest version.
    /// </summary>
    public long? UsedProjectVersionId { get; set; }

    public long? WorkQueueId { get; set; }

    public int? WorkQueueMaxUnhandledElements { get; set; }

    /// <summary>
    /// Seconds the agent waits before it starts reading the work queue.
    /// </summary>
    public int? WorkQueueStartTimeout { get; set; }

    public int? ExecutionTimeout { get; set; }

    public bool IsRepeatable { get; set; }

    public StatusLog LoggingMode { get; set; }

    public bool CreateSession { get; set; }

    public long? AccessGroupId { get; set; }

    public List<long> AgentGroupIds { get; set; } = [];

    public List<WorkParamModel> WorkDefinitionParams { get; set; } = [];
}
