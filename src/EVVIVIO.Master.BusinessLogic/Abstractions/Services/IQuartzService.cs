using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.Common.Constants;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IQuartzService
{
    Task ClearAllJobsByGroupAsync(string groupName);

    Task InterruptAndDeleteJobByJobKeyAsync(JobKey jobKey);

    /// <summary>
    /// Schedules the job by a cron expression, replacing a job of the same key.
    /// </summary>
    /// <param name="model">passed to the job in its data map</param>
    Task AddPeriodicShedulerByCronAsync<TJobFunc>(JobKey jobkey, string cronString, TimeZoneInfo? timeZoneInfo = null, object? model = null, bool ignoreMisfires = false)
        where TJobFunc : MasterJob, IJob;

    Task FireAndForgetAsync<TJobFunc>(JobKey? jobKey = null, object? model = null, QuartzJobPriority priority = QuartzJobPriority.Default)
        where TJobFunc : MasterJob, IJob;

    Task FireAndForgetWithDelayAsync<TJobFunc>(TimeSpan delay, JobKey? jobKey = null, object? model = null, QuartzJobPriority priority = QuartzJobPriority.Default)
        where TJobFunc : MasterJob, IJob;

    Task FireAndForgetWithStartTimeAsync<TJobFunc>(DateTime startTime, JobKey? jobKey = null, object? model = null, QuartzJobPriority priority = QuartzJobPriority.Default)
        where TJobFunc : MasterJob, IJob;

    /// <summary>
    /// Next fire time of the job; null when it is not scheduled.
    /// </summary>
    Task<DateTimeOffset?> GetStartTimeByJobKeyAsync(JobKey jobKey);

    /// <summary>
    /// The earliest next fire time of the job's triggers; null when it is not scheduled.
    /// </summary>
    Task<DateTimeOffset?> GetNextFireTimeByJobKeyAsync(JobKey jobKey);
}
