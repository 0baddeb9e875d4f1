/*
 * Holds one project template as a list row. It has the same columns as a project row plus
 * ProjectTemplateType, an enum from Models.Enums. Id is marked Visible = false, and ActualVersion
 * and AccessGroup are nested objects.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the project template list with its active version.
/// </summary>
public class ProjectTemplateListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public ProjectTemplateType ProjectTemplateType { get; set; }

    [ColumnDefinition]
    public string Author { get; set; }

    [ColumnDefinition]
    public ActualVersionInfo ActualVersion { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
