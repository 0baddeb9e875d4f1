namespace Master.ViewModels;

/// <summary>
/// A row of the projects list.
/// </summary>
public class ProjectViewModelTable
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Author { get; set; }

    public long? ActiveVersionId { get; set; }

    public string ActiveVersion { get; set; }

    public string AccessGroupName { get; set; }
}
