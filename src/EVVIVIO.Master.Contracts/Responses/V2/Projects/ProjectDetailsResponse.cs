using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// A project with its active version and all its versions.
/// </summary>
public class ProjectDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public ProjectVersionApiModel? ActiveVersion { get; set; }

    public List<ProjectVersionApiModel> ProjectVersions { get; set; } = [];
}
