namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Agent notification statuses. Combined as flags, so no member may be zero.
/// No caller names a member yet.
/// </summary>
[Flags]
public enum NotificationStatus
{
}
