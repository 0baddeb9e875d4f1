/*
 * Contract for adding an uploaded package stream to the feed and reporting the outcome.
 */
namespace EVVIVIO.Master.NuGetServer.Core.Services.Indexing;

public interface IPackageIndexingService
{
    Task<PackageIndexingResult> IndexAsync(Stream packageStream, CancellationToken cancellationToken);
}
