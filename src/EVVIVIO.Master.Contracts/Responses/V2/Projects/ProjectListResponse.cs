namespace EVVIVIO.Master.Contracts.Responses.V2.Projects;

/// <summary>
/// The projects of a list request.
/// </summary>
public record ProjectListResponse(List<ProjectListResponseItem> Items);
