/*
 * Starts the workflow schema named by its job model. For scheduler starts with a calendar-mode
 * schedule, it then asks the scheduler service to schedule the calendar job again.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.ProcessServiceModels;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

[DisallowConcurrentExecution()]
public class ProcessStartJob : MasterJob<ProcessStartJob>
{
    private readonly IWorkflowListService _workflowService;
    private readonly ISchedulerService _schedulerService;
    private readonly IMasterUserCacheService _masterUserCacheService;

    public static readonly JobKey Key = new(nameof(ProcessStartJob), FireForgetGroup);

    public ProcessStartJob(
        IWorkflowListService workflowService,
        Common.IDateTimeProvider dateTimeProvider,
        ISchedulerService schedulerService,
        IMasterUserCacheService masterUserCacheService,
        ILogger<ProcessStartJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _workflowService = workflowService;
        _schedulerService = schedulerService;
        _masterUserCacheService = masterUserCacheService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var model = context.GetModel<ProcessStartJobModel>();

        // The cache hands back a token source only when it accepts one for this process id. A null
        // result, like a cancelled job, means the workflow is not started and only an information
        // log is written.
        var tokenSource = await _masterUserCacheService.TryToAddWorkflowCancellationTokenAsync(model.ProcessId);

        // The workflow task is discarded rather than awaited, so the job finishes without waiting
        // for the run and does not observe that task's exceptions. The run starts with an empty
        // parameter list and the cached source's token, not the job's cancellation token.
        if (tokenSource != null && !context.CancellationToken.IsCancellationRequested)
            _ = _workflowService.RunWorkflowAsync(model.ProcessId, WorkflowStartTypes.ProcessStartJob, new List<ActivityParameter>(), tokenSource.Token);
        else
            _logger.LogInformation("Failed to start the workflow schema {WorkflowSchemaId}", model.ProcessId);

        // Rescheduling happens even when the start above was skipped. It only applies to
        // SchedulerStart with a non-null schedule in Calendar mode.
        if (model.StartType == WorkflowStartTypes.SchedulerStart && model.Schedule != null && model.Schedule.ScheduleMode == ScheduleMode.Calendar)
        {
            await _schedulerService.ScheduleCalendarJobAsync(model.Schedule);
        }
    }
}
