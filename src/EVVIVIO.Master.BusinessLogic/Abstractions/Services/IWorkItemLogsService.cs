using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Log lines that agents send for the work items they run.
/// </summary>
public interface IWorkItemLogsService
{
    Task WriteLog(long agentId, string logDate, string logLevel, string logMessage);

    Task WriteLogsAsync(LogsBatchModel logsBatch);
}
