namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A dependency to create with its first version. Id is filled in when it is created.
/// </summary>
public class DependencyModelNew
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    /// <summary>
    /// The stored file type of the dependency's packages.
    /// </summary>
    public string? FileType { get; set; }

    public List<string> Tags { get; set; } = [];

    public DependencyVersionModelNew Version { get; set; } = null!;
}
