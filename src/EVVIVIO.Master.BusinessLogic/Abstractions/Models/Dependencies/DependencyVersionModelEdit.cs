namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A stored dependency version with its edited licence and authors.
/// </summary>
public class DependencyVersionModelEdit
{
    public long Id { get; set; }

    public long DependencyId { get; set; }

    public string? Version { get; set; }

    public string? License { get; set; }

    public List<string> Authors { get; set; } = [];
}
