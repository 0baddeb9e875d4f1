namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Choices of the robot licence filter on the row's IsFree: a member's value is the bool's (0 false,
/// 1 true).
/// </summary>
public enum IsFree
{
    Busy,
    Free,
}
