namespace EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

/// <summary>
/// The versions of a project template.
/// </summary>
public record ProjectTemplateVersionListResponse(List<ProjectTemplateVersionListResponseItem> Items);
