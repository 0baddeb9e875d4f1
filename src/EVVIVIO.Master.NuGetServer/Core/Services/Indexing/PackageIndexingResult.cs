namespace EVVIVIO.Master.NuGetServer.Core.Services.Indexing;

/// <summary>
/// Outcome of indexing an uploaded package.
/// </summary>
public enum PackageIndexingResult
{
    Success,
    PackageAlreadyExists,
}
