namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of versions of an RPA project.
/// </summary>
public class ProjectVersionListFilter : ListFilterBase
{
    /// <summary>
    /// The project whose versions are listed.
    /// </summary>
    public long ProjectId { get; set; }
}
