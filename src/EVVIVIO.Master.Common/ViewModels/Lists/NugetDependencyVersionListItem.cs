namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the version list of one NuGet feed package.
/// </summary>
public class NugetDependencyVersionListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Version { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
