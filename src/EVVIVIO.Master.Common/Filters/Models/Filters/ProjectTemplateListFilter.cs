namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of project templates.
/// </summary>
public class ProjectTemplateListFilter : ListFilterBase;
