namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of a list request: the list it belongs to, the keyword search, the quick filters and the
/// custom filter conditions.
/// </summary>
public abstract class ListFilterBase
{
    public string ListName { get; set; }

    public string SearchTerm { get; set; }

    public List<FastFilterItem> FastFilters { get; set; } = [];

    public List<CustomFilterItem> CustomFilters { get; set; } = [];
}
