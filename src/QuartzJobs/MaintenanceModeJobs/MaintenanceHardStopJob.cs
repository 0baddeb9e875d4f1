/*
 * Final step of a delayed maintenance: disconnects every agent, then sets the maintenance mode to
 * MaintenanceAbort. It reads no data from the job context.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Models.Enums;
using Quartz;

namespace Master.QuartzJobs.MaintenanceModeJobs;

[DisallowConcurrentExecution()]
public class MaintenanceHardStopJob : MasterJob<MaintenanceHardStopJob>
{
    /// <summary>
    /// Registered in the fire-and-forget group. MaintenanceModeJob schedules this job under this
    /// key when its delay is above zero.
    /// </summary>
    public static readonly JobKey Key = new(nameof(MaintenanceHardStopJob), FireForgetGroup);

    private readonly IAgentConnectionsService _agentConnectionsService;
    private readonly ISettingsService _settingsService;

    public MaintenanceHardStopJob(IAgentConnectionsService agentConnectionsService,
        ISettingsService settingsService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<MaintenanceHardStopJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _agentConnectionsService = agentConnectionsService;
        _settingsService = settingsService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // The disconnect is awaited first, so the mode only reports MaintenanceAbort once agents
        // are gone. If the disconnect throws, the mode is not changed.
        await _agentConnectionsService.DisconnectAllAgentsAsync();
        await _settingsService.SetMaintenanceModeAsync(MaintenanceMode.MaintenanceAbort);
    }
}
