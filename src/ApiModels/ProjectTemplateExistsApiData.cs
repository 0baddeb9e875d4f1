namespace Master.ApiModels;

/// <summary>
/// A template named by id or by name (exactly one of the two).
/// </summary>
public class ProjectTemplateExistsApiData
{
    public int? TemplateId { get; set; }

    public string? TemplateName { get; set; }
}
