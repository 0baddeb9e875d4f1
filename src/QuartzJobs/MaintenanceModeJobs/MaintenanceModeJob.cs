/*
 * Begins maintenance from the parameters in its job model. It can first soft-stop every executing
 * work definition. It then either schedules MaintenanceHardStopJob after a delay or sets the final
 * maintenance mode at once.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Models.Enums;
using Quartz;

namespace Master.QuartzJobs.MaintenanceModeJobs;

[DisallowConcurrentExecution()]
public class MaintenanceModeJob : MasterJob<MaintenanceModeJob>
{
    private readonly ISettingsService _settingsService;
    private readonly IQuartzService _quartzService;
    private readonly IWorkService _workService;

    public static readonly JobKey Key = new(nameof(MaintenanceModeJob), FireForgetGroup);

    public MaintenanceModeJob(
        ISettingsService settingsService,
        IQuartzService quartzService,
        IWorkService workService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<MaintenanceModeJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _settingsService = settingsService;
        _workService = workService;
        _quartzService = quartzService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var model = context.GetModel<MaintenanceModeJobModel>();

        // Soft stops are issued one work definition at a time, each awaited before the next. They
        // happen before the delay decision on both branches.
        if (model.MaintenanceModeParams.SoftStop)
        {
            var executingWorkDefinitionIds = await _workService.GetAllExecutingWorkDefinitionIds();

            foreach (var workDefinitionId in executingWorkDefinitionIds)
            {
                await _workService.SoftStopWorkAsync(workDefinitionId);
            }
        }

        // Delay is in seconds; for example, 300 schedules the hard stop five minutes later. In
        // that case this job leaves the mode alone, and MaintenanceHardStopJob later sets
        // MaintenanceAbort. Zero or a negative value skips scheduling and sets the mode now.
        if (model.MaintenanceModeParams.Delay > 0)
        {
            await _quartzService.FireAndForgetWithDelayAsync<MaintenanceHardStopJob>(
                    TimeSpan.FromSeconds(model.MaintenanceModeParams.Delay),
                    MaintenanceHardStopJob.Key,
                    priority: QuartzJobPriority.NormalizedOnce
                );
        }
        else
        {
            // With no delay, MaintenanceAdvanced ends in MaintenanceAbort and any other mode ends
            // in MaintenanceComplete.
            if (model.Mode == MaintenanceMode.MaintenanceAdvanced)
            {
                await _settingsService.SetMaintenanceModeAsync(MaintenanceMode.MaintenanceAbort);
            }
            else
            {
                await _settingsService.SetMaintenanceModeAsync(MaintenanceMode.MaintenanceComplete);
            }
        }
    }
}
