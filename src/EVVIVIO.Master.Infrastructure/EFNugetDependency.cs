namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// A package of the internal NuGet feed (its id is <see cref="Name"/>), with its versions.
/// </summary>
public class EFNugetDependency
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    /// <summary>
    /// The description of the last uploaded version.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// The tags of the last uploaded version, as the manifest gives them (separated by spaces).
    /// </summary>
    public string? Tags { get; set; }

    /// <summary>
    /// The tags of <see cref="Tags"/>, one each.
    /// </summary>
    public ICollection<EFNugetTag> NugetTags { get; set; } = new List<EFNugetTag>();

    public DateTime CreatedOn { get; set; }

    public ICollection<EFNugetDependencyVersion> Versions { get; set; } = new List<EFNugetDependencyVersion>();
}
