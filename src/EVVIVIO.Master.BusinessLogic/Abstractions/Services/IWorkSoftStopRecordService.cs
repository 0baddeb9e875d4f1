using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkSoftStopRecordService
{
    /// <summary>
    /// Whether a soft stop was requested for the work item or its work definition.
    /// </summary>
    Task<bool> CheckActualSoftStopAsync(WorkItem workItem, bool removeRecord);
}
