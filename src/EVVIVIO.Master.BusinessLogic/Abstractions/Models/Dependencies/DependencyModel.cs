namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A dependency with its description and tags.
/// </summary>
public class DependencyModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public List<string> Tags { get; set; } = [];
}
