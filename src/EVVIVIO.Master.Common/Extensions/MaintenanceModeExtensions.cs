using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Extensions;

public static class MaintenanceModeExtensions
{
    /// <summary>
    /// True in every mode but Normal.
    /// </summary>
    public static bool IsMaintenanceModeActivated(this MaintenanceMode mode)
        => mode != MaintenanceMode.Normal;

    /// <summary>
    /// True while an emergency stop is starting or holds the server.
    /// </summary>
    public static bool IsEmergencyModeActivated(this MaintenanceMode mode)
        => mode is MaintenanceMode.Emergency or MaintenanceMode.EmergencyHardStop or MaintenanceMode.EmergencyHardStopForce;
}
