/*
 * Columns of the processing job list: a name, counts of all, new, in-work, completed and failed
 * files, a status text, and times. Only Id is marked not visible.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the document processing job list with its file counts.
/// </summary>
public class IdpProcessListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    /// <summary>
    /// Each count is its own int; nothing here ties the total to the sum of the others.
    /// </summary>
    [ColumnDefinition]
    public int TotalFilesCount { get; set; }

    [ColumnDefinition]
    public int NewFilesCount { get; set; }

    [ColumnDefinition]
    public int FilesInWorkCount { get; set; }

    [ColumnDefinition]
    public int FilesCompletedCount { get; set; }

    [ColumnDefinition]
    public int FilesErrorCount { get; set; }

    [ColumnDefinition]
    public string Status { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
