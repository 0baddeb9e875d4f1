using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.Common.Models.ShedulerServiceModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Quartz jobs of the stored schedulers.
/// </summary>
public interface ISchedulerService
{
    /// <summary>
    /// Removes every scheduler job and adds one for each active scheduler.
    /// </summary>
    Task CheckScheduleAsync();

    Task AddOrUpdateJobAsync(SchedulerModel scheduler);

    Task RemoveJobAsync(long schedulerId);

    /// <summary>
    /// The next fire time (UTC) of the scheduler's Quartz trigger; null when it has no job.
    /// </summary>
    Task<DateTime?> GetNextExecutionTimeAsync(long schedulerId);

    /// <summary>
    /// Books the next start of a calendar scheduler.
    /// </summary>
    Task ScheduleCalendarJobAsync(ScheduleServiceModel scheduler);

    /// <param name="withDisabled">true to include the schedulers that are switched off</param>
    Task<List<SchedulerModelEdit>> GetByTypeAsync(long scheduleTypeId, bool withDisabled = false);
}
