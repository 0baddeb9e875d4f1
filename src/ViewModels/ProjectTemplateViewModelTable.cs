/*
 * Flat row for a project template list, with its current version's label, author and creation
 * date. The date is nullable, so a row can have no version date.
 */
using System;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ViewModels;

public sealed class ProjectTemplateViewModelTable
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Author { get; set; }
    public string AccessGroupName { get; set; }
    public string ActualVersion { get; set; }
    public string ActualVersionAuthor { get; set; }
    public DateTime? ActualVersionCreationDate { get; set; }
    public ProjectTemplateType TemplateType { get; set; }
}
