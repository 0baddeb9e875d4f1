/*
 * Names the project id and version text of a download.
 */
namespace Master.ApiModels;

public class ProjectDownloadApiData
{
    public int ProjectId { get; set; }

    public string Version { get; set; } = null!;
}
