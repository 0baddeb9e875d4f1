namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Agent notification statuses: the outcomes of a robot run that are mailed, named as the work
/// statuses they stand for. Combined as flags, so no member may be zero.
/// </summary>
[Flags]
public enum NotificationStatus
{
    InDeploy = 1,
    Failed = 2,
    ScriptError = 4,
    Aborted = 8,
    ExecutionTimeout = 16,
    ErrorLicenseNotVacant = 32,
}
