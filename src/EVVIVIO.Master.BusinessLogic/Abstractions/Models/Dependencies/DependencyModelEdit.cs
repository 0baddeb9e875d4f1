namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A stored dependency with its edited description and tags.
/// </summary>
public class DependencyModelEdit
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public List<string> Tags { get; set; } = [];
}
