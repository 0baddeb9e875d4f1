/*
 * Wraps a template list that starts empty rather than null.
 */
namespace Master.ApiModels;

public class ProjectTemplateListApiViewModel
{
    public List<ProjectTemplateApiData> Templates { get; set; } = new();
}
