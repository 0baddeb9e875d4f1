using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.QuartzJobs.MaintenanceModeJobs;

/// <summary>
/// What the maintenance and emergency jobs are started with: the mode before the switch, and the
/// maintenance parameters (none for an emergency stop).
/// </summary>
public class MaintenanceModeJobModel
{
    public MaintenanceModeParams? MaintenanceModeParams { get; set; }

    public MaintenanceMode Mode { get; set; }
}
