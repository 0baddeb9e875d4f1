namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// A project of the list with the number of its active version.
/// </summary>
public class ProjectListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public string? ActiveVersion { get; set; }
}
