using NuGet.Versioning;

namespace EVVIVIO.Master.NuGetServer.Services.Content;

/// <summary>
/// The package content resource (flat container) of the NuGet feed.
/// </summary>
public interface IPackageContentService
{
    /// <summary>
    /// The package's versions, normalized and in lower case; null when no package has the id.
    /// </summary>
    Task<List<string>?> GetPackageVersionsOrNullAsync(string packageId, CancellationToken cancellationToken);

    /// <summary>
    /// The .nupkg of the version; null when the package or the version is unknown.
    /// </summary>
    Task<Stream?> GetPackageContentStreamOrNullAsync(string packageId, NuGetVersion packageVersion, CancellationToken cancellationToken);
}
