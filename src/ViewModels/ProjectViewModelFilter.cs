namespace Master.ViewModels;

/// <summary>
/// A filter of the projects list: all projects, or those of one access group.
/// </summary>
public class ProjectViewModelFilter : IFilterTreeElement<ProjectViewModelFilter>
{
    public long? AccessGroupId { get; init; }

    public string Title { get; init; }

    public IReadOnlyList<ProjectViewModelFilter> Childs { get; init; } = [];

    /// <summary>
    /// All projects, with one narrower filter per access group the user may filter by.
    /// </summary>
    public static ProjectViewModelFilter Constructor(List<long?> filterAccessGroup) => new()
    {
        Title = "AllProjects",
        Childs = filterAccessGroup.Where(id => id != null)
            .Select(id => new ProjectViewModelFilter { AccessGroupId = id, Title = "AccessGroup" })
            .ToList(),
    };
}
