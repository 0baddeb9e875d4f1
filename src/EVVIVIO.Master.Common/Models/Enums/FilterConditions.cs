namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Comparison of a custom filter condition.
/// </summary>
public enum FilterConditions
{
    Equal,
}
