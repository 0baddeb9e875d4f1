namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Sort direction of a list.
/// </summary>
public enum SortType
{
    Ascending,
    Descending,
}
