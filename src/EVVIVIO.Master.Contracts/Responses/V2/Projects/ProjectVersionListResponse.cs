namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// The versions of a project.
/// </summary>
public record ProjectVersionListResponse(List<ProjectVersionListResponseItem> Items);
