namespace EVVIVIO.Master.Common.Filters;

/// <summary>
/// Describes one filterable field of a list: its label, the property it filters and how its value is read.
/// </summary>
public class FilterTypeDescription
{
    public string DisplayName { get; set; }

    public string FullName { get; set; }

    public string TypeName { get; set; }

    public string[] EnumNames { get; set; }
}
