/*
 * Columns of the dependency list: name, description, file type, latest version, authors and tags
 * as string lists, and times. Only Id is marked Visible = false.
 */
namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the dependency list.
/// </summary>
public class DependencyListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public string FileType { get; set; }

    /// <summary>
    /// Plain text, not a version entity.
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
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
