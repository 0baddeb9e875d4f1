using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;

public class WorkStartResult
{
    public WorkItemStartStatus WorkItemStartStatus { get; set; }

    /// <summary>
    /// The work item created, when one was.
    /// </summary>
    public long? WorkItemId { get; set; }
}
