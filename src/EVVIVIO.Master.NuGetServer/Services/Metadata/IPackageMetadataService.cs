using NuGet.Versioning;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

public interface IPackageMetadataService
{
    /// <summary>
    /// Null when no package has the id.
    /// </summary>
    Task<BaGetterRegistrationIndexResponse?> GetRegistrationIndexOrNullAsync(string packageId, CancellationToken cancellationToken);

    /// <summary>
    /// Null when the package or the version is unknown.
    /// </summary>
    Task<RegistrationLeafResponse?> GetRegistrationLeafOrNullAsync(string packageId, NuGetVersion packageVersion, CancellationToken cancellationToken);
}
