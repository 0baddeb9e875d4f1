/*
 * Names the template to download; its Version may be null.
 */
namespace Master.ApiModels;

public class ProjectTemplateDownloadApiData
{
    public int TemplateId { get; set; }

    public string? Version { get; set; }
}
