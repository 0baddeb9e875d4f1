using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkItem : IEntity
{
    public long Id { get; set; }
    public long WorkDefinitionId { get; set; }
    public WorkDefinition WorkDefinition { get; set; } = null!;
    public long WorkQueueId { get; set; }
    public WorkQueue WorkQueue { get; set; } = null!;
    public long? AgentId { get; set; }
    public Agent? Agent { get; set; }
    public string? AgentVersion { get; set; }
    public WorkStatus WorkStatus { get; set; }
    public StartType StartType { get; set; }
    /// <summary>
    /// The user who started the work item, if a user did.
    /// </summary>
    public string? UserLaunchId { get; set; }
    public string? UserLaunchName { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime? ExecutionStartTime { get; set; }
    public DateTime? ExecutionEndTime { get; set; }
    public string? ExecutionResult { get; set; }
    public bool SoftStopFlag { get; set; }

    /// <summary>
    /// The parameters sent with the start (a ParamsForSend as JSON), used in place of the work
    /// definition's own values; null when none were sent.
    /// </summary>
    public string? SentParameters { get; set; }

    public bool InProgress => WorkStatus == WorkStatus.InWork;
}
