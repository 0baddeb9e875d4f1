using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Table behaviour of a list column: whether the user may hide it or sort by it, the quick filter it
/// offers and whether that quick filter is shown by default.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ColumnSettingsAttribute : Attribute
{
    public bool HidingDisabled { get; set; }

    public bool SortingDisabled { get; set; }

    public FilterElements FastFilter { get; set; }

    public bool DefaultFastFilter { get; set; }
}
