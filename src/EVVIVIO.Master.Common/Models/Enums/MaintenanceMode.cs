namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Maintenance state of the server. Stored as a name or a number.
/// </summary>
public enum MaintenanceMode
{
    Normal,
    Maintenance,
    MaintenanceAdvanced,
    MaintenanceHardStop,
    MaintenanceHardStopForce,
    MaintenanceAbort,
    MaintenanceComplete,
    PostMaintenance,
    SoftStop,
    HardStopped,
    Emergency,
    EmergencyHardStop,
    EmergencyHardStopForce,
}
