using NuGet.Versioning;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the version list of one project template.
/// </summary>
public class ProjectTemplateVersionListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public NuGetVersion Version { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public bool ActiveVersion { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
