using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;

/// <summary>
/// A project to create together with its first version, uploaded as <see cref="FileStream"/>.
/// </summary>
public class ProjectModelNew : IPrivateItemModel
{
    public string ProjectName { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    public string Version { get; set; } = null!;

    /// <summary>
    /// The first version becomes the project's active version.
    /// </summary>
    public bool IsActive { get; set; }

    public bool HasDependencies { get; set; }

    public Stream? FileStream { get; set; }

    public FileType FileType { get; set; }

    public long? AccessGroupId { get; set; }

    public bool IsPrivate { get; set; }

    public string CreatedBy { get; set; } = string.Empty;
}
