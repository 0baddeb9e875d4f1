namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// An author named in the manifests of the NuGet feed, shared by name, so that lists filter by it.
/// </summary>
public class EFNugetAuthor
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public ICollection<EFNugetDependencyVersion> Versions { get; set; } = new List<EFNugetDependencyVersion>();
}
