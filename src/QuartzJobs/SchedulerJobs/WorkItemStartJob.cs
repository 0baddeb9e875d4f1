/*
 * Launches a work definition described by its job model on behalf of the system user. For calendar
 * starts, it then asks the scheduler service to schedule the calendar job again.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.WorkItemsServiceModels;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

[DisallowConcurrentExecution()]
public class WorkItemStartJob : MasterJob<WorkItemStartJob>
{
    private readonly IWorkService _workService;
    private readonly ISchedulerService _schedulerService;

    public static readonly JobKey Key = new(nameof(WorkItemStartJob), FireForgetGroup);

    public WorkItemStartJob(
        IWorkService workService,
        Common.IDateTimeProvider dateTimeProvider,
        ISchedulerService schedulerService,
        ILogger<WorkItemStartJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _workService = workService;
        _schedulerService = schedulerService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var model = context.GetModel<WorkItemStartJobModel>();

        // Unlike ProcessStartJob, the launch is awaited, so the rescheduling below only happens if
        // HandleWorkStartAsync completes without throwing. A BlockId that is null or not a valid
        // GUID becomes Guid.Empty instead of failing the job.
        await _workService.HandleWorkStartAsync(new WorkLaunchModel
        {
            WorkDefinitionId = model.WorkDefinitionId,
            StartType = model.StartType,
            WorkflowSchemaId = model.ProcessId,
            WorkflowSchemaBlockId = Guid.TryParse(model.BlockId, out var blockId) ? blockId : Guid.Empty,
            SentParameters = model.ParamsForSend,
            User = SystemMasterUser.Create()
        }, default);

        // This check uses StartType.Calendar, whereas ProcessStartJob checks
        // WorkflowStartTypes.SchedulerStart. Both also require a non-null schedule in Calendar
        // mode.
        if (model.StartType == StartType.Calendar && model.Schedule != null && model.Schedule.ScheduleMode == ScheduleMode.Calendar)
        {
            await _schedulerService.ScheduleCalendarJobAsync(model.Schedule);
        }
    }
}
