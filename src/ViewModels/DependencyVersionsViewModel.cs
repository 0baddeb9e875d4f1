using EVVIVIO.Master.Common.ViewModels;

namespace Master.ViewModels;

/// <summary>
/// Page model for one dependency and a page of its versions.
/// </summary>
public record DependencyVersionsViewModel
{
    /// <summary>
    /// Current dependency information
    /// </summary>
    public DependencyViewModel Dependency { get; set; }
    /// <summary>
    /// Responsible for version list, current page, and page size
    /// </summary>
    public IndexViewModel<DependencyVersionListItem> Versions { get; set; }
}
