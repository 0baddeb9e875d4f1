using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;

/// <summary>
/// A version of a project: read from the store, or uploaded as <see cref="FileStream"/>.
/// </summary>
public class ProjectVersionModel
{
    public long Id { get; set; }

    public long ProjectId { get; set; }

    public string? ProjectName { get; set; }

    public long? AccessGroupId { get; set; }

    public string Version { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    /// <summary>
    /// True when this is (or is to become) the project's active version.
    /// </summary>
    public bool IsActive { get; set; }

    public bool HasDependencies { get; set; }

    public FileType FileType { get; set; }

    public Stream? FileStream { get; set; }

    /// <summary>
    /// Names of the entries of the version's package, offered as entry points.
    /// </summary>
    public List<string> PackageEntries { get; set; } = [];

    /// <summary>
    /// Id of the user who uploaded the version.
    /// </summary>
    public string? CreatedBy { get; set; }

    public DateTime CreatedOn { get; set; }
}
