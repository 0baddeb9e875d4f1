namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of versions of a project template.
/// </summary>
public class ProjectTemplateVersionListFilter : ListFilterBase
{
    /// <summary>
    /// The template whose versions are listed.
    /// </summary>
    public long TemplateId { get; set; }
}
