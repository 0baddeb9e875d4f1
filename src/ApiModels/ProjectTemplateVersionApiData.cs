/*
 * Describes one template version: its version text, description, file name and size, dependencies
 * flag, creation time and creator, and the IsActual flag.
 */
namespace Master.ApiModels;

public class ProjectTemplateVersionApiData
{
    public long Id { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public string FileName { get; set; } = null!;

    public bool HasDependencies { get; set; }

    public long FileSize { get; set; }

    public DateTime CreatedOn { get; set; }

    public string? CreatedBy { get; set; }

    public bool IsActual { get; set; }
}
