namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the version list of one dependency.
/// </summary>
public class DependencyVersionListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Version { get; set; }

    [ColumnDefinition]
    public string License { get; set; }

    [ColumnDefinition]
    public List<string> Authors { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
