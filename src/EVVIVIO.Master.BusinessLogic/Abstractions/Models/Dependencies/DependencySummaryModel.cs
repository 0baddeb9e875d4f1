namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A dependency as the V1 API lists it.
/// </summary>
public class DependencySummaryModel
{
    public long Id { get; set; }

    public string Title { get; set; } = null!;

    public string? Description { get; set; }

    /// <summary>
    /// The version string of the newest version.
    /// </summary>
    public string? LastVersion { get; set; }

    public List<string> Tags { get; set; } = [];
}
