using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;

/// <summary>
/// The maintenance mode and the counts of work, agents and processes shown beside it.
/// </summary>
public class MaintenanceStatus
{
    public MaintenanceMode Mode { get; set; }

    public int TaskCount { get; set; }

    public int TaskInWorkCount { get; set; }

    public int AgentsCount { get; set; }

    public int ConnectedAgentsCount { get; set; }

    public int ProcessesCount { get; set; }

    public int ProcessesInWorkCount { get; set; }

    /// <summary>
    /// UTC time of the scheduled hard stop; null outside a maintenance hard stop.
    /// </summary>
    public DateTime? MaintenanceModeHardStopTime { get; set; }

    public bool StopSoftTask { get; set; }

    /// <summary>
    /// Seconds before the emergency stop.
    /// </summary>
    public int EmergencyStopDelay { get; set; }
}
