using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;

/// <summary>
/// The end of a work item as an agent reports it.
/// </summary>
public record WorkItemFinishModel(long WorkItemId, WorkStatus Status, string? ErrorDetails = null, string? Reason = null);
