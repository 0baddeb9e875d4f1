namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A stored version of a dependency as the V1 API lists it.
/// </summary>
public class DependencyVersionModel
{
    /// <summary>
    /// The id of the stored file of the version.
    /// </summary>
    public string? FileId { get; set; }

    public string Version { get; set; } = null!;

    public string? License { get; set; }

    public List<string> Authors { get; set; } = [];
}
