/*
 * One-shot job that forcibly disconnects every agent and then moves the maintenance setting on,
 * choosing the new mode from the Mode in its job data model.
 */
using Master.QuartzJobs.MaintenanceModeJobs;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Models.Enums;
using Quartz;

namespace Master.QuartzJobs.MaintenanceModeJobs;

[DisallowConcurrentExecution()]
public class EmergencyModeJob : MasterJob<EmergencyModeJob>
{
    private readonly ISettingsService _settingsService;
    private readonly IAgentConnectionsService _agentConnectionsService;

    public static readonly JobKey Key = new(nameof(EmergencyModeJob), FireForgetGroup);

    public EmergencyModeJob(
        ISettingsService settingsService,
        IAgentConnectionsService agentConnectionsService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<EmergencyModeJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _settingsService = settingsService;
        _agentConnectionsService = agentConnectionsService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // The MaintenanceModeJobModel is read from the job data, and only its Mode is used here.
        var model = context.GetModel<MaintenanceModeJobModel>();

        // Agents are disconnected before the setting changes on either branch. If the disconnect
        // throws, the mode is left as it was.
        await _agentConnectionsService.DisconnectAllAgentsAsync();

        // A model at MaintenanceComplete ends in MaintenanceAbort. Any other mode,
        // MaintenanceAdvanced included, ends in MaintenanceAdvanced.
        if (model.Mode == MaintenanceMode.MaintenanceComplete)
        {
            await _settingsService.SetMaintenanceModeAsync(MaintenanceMode.MaintenanceAbort);
        }
        else
        {
            await _settingsService.SetMaintenanceModeAsync(MaintenanceMode.MaintenanceAdvanced);
        }
    }
}
