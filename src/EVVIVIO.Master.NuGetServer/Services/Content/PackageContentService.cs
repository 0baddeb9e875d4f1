/*
 * Serves package version lists and the stored file of one version. Both are found through
 * PackageMetadataService's lookup, which matches package ids in any case and loads their versions.
 */
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.NuGetServer.Services.Metadata;
using NuGet.Versioning;

namespace EVVIVIO.Master.NuGetServer.Services.Content;

public class PackageContentService : IPackageContentService
{
    private readonly IMasterDatabaseFactory _database;

    public PackageContentService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    /// <summary>
    /// Versions sort by NuGet version rather than as text, so 1.10.0 comes after 1.9.0, and are
    /// then lowercased. The result is null for an unknown package and empty for a package with no
    /// versions.
    /// </summary>
    public async Task<List<string>?> GetPackageVersionsOrNullAsync(string packageId, CancellationToken cancellationToken)
    {
        var package = await PackageMetadataService.FindAsync(_database, packageId, cancellationToken);
        return package?.Versions.OrderBy(v => NuGetVersion.Parse(v.Version)).Select(v => v.Version.ToLowerInvariant()).ToList();
    }

    public async Task<Stream?> GetPackageContentStreamOrNullAsync(string packageId, NuGetVersion packageVersion, CancellationToken cancellationToken)
    {
        var package = await PackageMetadataService.FindAsync(_database, packageId, cancellationToken);
        // Versions compare as parsed NuGet versions, so a request for 1.0 finds a stored 1.0.0.
        // The result is null when the package or the version is unknown.
        var version = package?.Versions.FirstOrDefault(v => NuGetVersion.Parse(v.Version) == packageVersion);
        return version == null ? null : await StoredFiles.OpenAsync(_database, version.FileId);
    }
}
