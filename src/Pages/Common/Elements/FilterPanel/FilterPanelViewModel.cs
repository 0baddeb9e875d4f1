namespace Master.Pages.Common.Elements.FilterPanel;

/// <summary>
/// The filters set in a list page's filter panel, one text per filter.
/// </summary>
public class FilterPanelViewModel
{
    public List<string> FilterInstances { get; set; } = [];
}
