namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// The project templates of a list request.
/// </summary>
public record ProjectTemplateListResponse(List<ProjectTemplateListResponseItem> Items);
