/*
 * Periodic job that runs the shared MasterJob start-up in base.Execute and then hands the run to
 * the cleaner service. It passes the job's cancellation token so that a scheduler interrupt or
 * shutdown can reach the cleanup. The job belongs to Group rather than the fire-and-forget group
 * and never overlaps with itself.
 */
using Master.QuartzJobs.LogsCleanerJobs;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Services.Abstractions;
using Quartz;

namespace Master.QuartzJobs.LogsCleanerJobs;

[DisallowConcurrentExecution()]
public class LogsCleanerJob : MasterJob<LogsCleanerJob>
{
    public static readonly JobKey Key = new(nameof(LogsCleanerJob), Group);

    private readonly ICleanerHostedService _cleanerLogService;

    public LogsCleanerJob(ICleanerHostedService cleanerLogService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<LogsCleanerJob> logger): base(Key, logger, dateTimeProvider)
    {
        _cleanerLogService = cleanerLogService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        await _cleanerLogService.ExecuteAsync(context.CancellationToken);
    }
}
