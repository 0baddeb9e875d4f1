namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of RPA projects.
/// </summary>
public class ProjectListFilter : ListFilterBase;
