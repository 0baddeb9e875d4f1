/*
 * Maps setting type names to the readable names used in audit messages.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Display names of the stored settings, by setting type name (for audit messages).
/// </summary>
public static class Settings
{
    /// <summary>
    /// Keys come from nameof on SettingType members, so renaming a member renames its key at
    /// compile time. Setting types not listed here have no entry: the indexer throws
    /// KeyNotFoundException for them and TryGetValue returns false. For example, the key
    /// "Maintenance" gives "Maintenance mode". Lookups use the default case-sensitive string
    /// comparer, so "maintenance" finds nothing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> SettingsNames = new Dictionary<string, string>
    {
        [nameof(SettingType.ActiveDirectoryBindingId)] = "Directory binding account",
        [nameof(SettingType.ActiveDirectoryBindingSecret)] = "Directory binding password",
        [nameof(SettingType.ActiveDirectoryKerberosKeyTabPath)] = "Kerberos keytab path",
        [nameof(SettingType.ADGroupsSynchronization)] = "Directory groups synchronization",
        [nameof(SettingType.AdMinimumFilterLength)] = "Directory search minimum length",
        [nameof(SettingType.CsvExportRecordsLimit)] = "CSV export records limit",
        [nameof(SettingType.DefaultAdminPasswordLength)] = "Default password length",
        [nameof(SettingType.DefaultDataQueueItemAwaitingTime)] = "Default data queue item awaiting time",
        [nameof(SettingType.DefaultMailAccount)] = "Default mail account",
        [nameof(SettingType.ExportLimit)] = "Export limit",
        [nameof(SettingType.Maintenance)] = "Maintenance mode",
        [nameof(SettingType.MaintenanceSoftStop)] = "Maintenance soft stop",
        [nameof(SettingType.MaintenanceStopDelay)] = "Maintenance stop delay",
        [nameof(SettingType.NotifyAboutRobotErrors)] = "Notify about robot errors",
        [nameof(SettingType.UseAdGroups)] = "Use directory groups",
        [nameof(SettingType.UseCsvExportRecordsLimit)] = "Use CSV export records limit",
        [nameof(SettingType.ActiveDirectoryEnabled)] = "Directory enabled",
        [nameof(SettingType.ActiveDirectoryController)] = "Directory server",
        [nameof(SettingType.ActiveDirectoryPort)] = "Directory port",
        [nameof(SettingType.ActiveDirectoryDomain)] = "Directory domain",
        [nameof(SettingType.ActiveDirectoryKerberosEnabled)] = "Kerberos enabled",
    };
}
