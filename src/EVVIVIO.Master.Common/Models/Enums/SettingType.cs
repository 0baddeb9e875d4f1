namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Keys of the stored settings.
/// </summary>
public enum SettingType
{
    ActiveDirectoryBindingId,
    ActiveDirectoryBindingSecret,
    ActiveDirectoryKerberosKeyTabPath,
    ADGroupsSynchronization,
    AdMinimumFilterLength,
    CsvExportRecordsLimit,
    DefaultAdminPasswordLength,
    DefaultDataQueueItemAwaitingTime,
    DefaultMailAccount,
    ExportLimit,
    Maintenance,
    MaintenanceSoftStop,
    MaintenanceStopDelay,
    NotifyAboutRobotErrors,
    UseAdGroups,
    UseCsvExportRecordsLimit,
    ActiveDirectoryEnabled,
    ActiveDirectoryController,
    ActiveDirectoryPort,
    ActiveDirectoryDomain,
    ActiveDirectoryKerberosEnabled,

    /// <summary>
    /// The key of the stored secrets, protected with Data Protection.
    /// </summary>
    SecretKey,
}
