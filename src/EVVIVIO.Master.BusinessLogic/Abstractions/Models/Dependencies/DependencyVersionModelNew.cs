namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A version of a dependency to upload, with its file content.
/// </summary>
public class DependencyVersionModelNew
{
    public long DependencyId { get; set; }

    public string Version { get; set; } = null!;

    public string? License { get; set; }

    public List<string> Authors { get; set; } = [];

    public Stream FileStream { get; set; } = null!;
}
