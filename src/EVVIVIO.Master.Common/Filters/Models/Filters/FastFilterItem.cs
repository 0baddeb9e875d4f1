using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// A quick filter chosen above a list: which quick filter element and its value.
/// </summary>
public class FastFilterItem
{
    public FilterElements ElementType { get; set; }

    public string Value { get; set; }
}
