namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Periods the data queue statistics can be limited to.
/// No caller names a member yet.
/// </summary>
public enum Period
{
}
