namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// A tag named in the manifests of the NuGet feed, shared by name, so that lists filter by it.
/// </summary>
public class EFNugetTag
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public ICollection<EFNugetDependency> Dependencies { get; set; } = new List<EFNugetDependency>();
}
