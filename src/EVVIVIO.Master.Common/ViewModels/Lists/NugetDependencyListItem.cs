/*
 * Holds one package of the NuGet feed as a list row, with Id marked Visible = false and every
 * other property a plain column.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the internal NuGet feed package list.
/// </summary>
public class NugetDependencyListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    /// <summary>
    /// The version is kept as text here, not as a NuGetVersion.
    /// </summary>
    [ColumnDefinition]
    public string LastVersion { get; set; }

    [ColumnDefinition]
    public List<string> Authors { get; set; }

    [ColumnDefinition]
    public List<string> Tags { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
