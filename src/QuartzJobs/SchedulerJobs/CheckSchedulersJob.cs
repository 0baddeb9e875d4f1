/*
 * Periodic job that runs the base MasterJob start-up and then delegates to the scheduler service's
 * CheckScheduleAsync, which holds all the scheduling logic. DisallowConcurrentExecution stops two
 * checks from overlapping.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

[DisallowConcurrentExecution()]
public class CheckSchedulersJob : MasterJob<CheckSchedulersJob>
{
    public static readonly JobKey Key = new(nameof(CheckSchedulersJob), Group);

    private readonly ISchedulerService _schedulerService;

    public CheckSchedulersJob(ISchedulerService schedulerService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<CheckSchedulersJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _schedulerService = schedulerService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        await _schedulerService.CheckScheduleAsync();
    }
}
