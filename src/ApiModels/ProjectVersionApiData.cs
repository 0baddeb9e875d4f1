/*
 * Describes one project version: its version text, description, optional entry point, dependencies
 * flag, file size, creation time, creator and modifier names, and the IsActual flag.
 */
namespace Master.ApiModels;

public class ProjectVersionApiData
{
    public long Id { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    public bool HasDependencies { get; set; }

    public long FileSize { get; set; }

    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// User name of the uploader.
    /// </summary>
    public string? CreatedBy { get; set; }

    public string? ModifiedBy { get; set; }

    public bool IsActual { get; set; }
}
