namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// One uploaded version of a NuGet feed package; the .nupkg is a stored file.
/// </summary>
public class EFNugetDependencyVersion
{
    public long Id { get; set; }

    public long NugetDependencyId { get; set; }

    public EFNugetDependency NugetDependency { get; set; } = null!;

    /// <summary>
    /// The normalized version.
    /// </summary>
    public string Version { get; set; } = null!;

    /// <summary>
    /// The manifest's authors (separated by commas).
    /// </summary>
    public string? Authors { get; set; }

    /// <summary>
    /// The authors of <see cref="Authors"/>, one each.
    /// </summary>
    public ICollection<EFNugetAuthor> NugetAuthors { get; set; } = new List<EFNugetAuthor>();

    /// <summary>
    /// The manifest's dependency groups as the registration resource gives them (JSON).
    /// </summary>
    public string? DependencyGroups { get; set; }

    public Guid FileId { get; set; }

    public DateTime CreatedOn { get; set; }
}
