using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkItemLogCleanerService
{
    /// <summary>
    /// How many work item logs the cleaning settings select.
    /// </summary>
    Task<LogsStatistic> GetLogsStatisticAsync(CleanerSettings settings);
}
