/*
 * Builds the feed's registration responses from the stored packages: an index listing every
 * version of a package, and a leaf for one version. Every address comes from NugetFeedUrls with
 * the current HTTP request, so it carries the host the client called. Both responses start from
 * FindAsync, which loads a package with all its versions in one query. PackageContentService uses
 * the same lookup.
 */
using System.Text.Json;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using NuGet.Versioning;

namespace EVVIVIO.Master.NuGetServer.Services.Metadata;

/// <summary>
/// The registration resource of the NuGet feed, with addresses for the current request's host.
/// </summary>
public class PackageMetadataService : IPackageMetadataService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public PackageMetadataService(IMasterDatabaseFactory database, IHttpContextAccessor httpContextAccessor)
    {
        _database = database;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Null when there is no current HTTP context; it is passed on to NugetFeedUrls as it is.
    /// </summary>
    private HttpRequest? Request => _httpContextAccessor.HttpContext?.Request;

    public async Task<BaGetterRegistrationIndexResponse?> GetRegistrationIndexOrNullAsync(string packageId, CancellationToken cancellationToken)
    {
        var package = await FindAsync(_database, packageId, cancellationToken);
        // An unknown package and a package without versions both answer null, since the page needs
        // a lowest and a highest version.
        if (package == null || package.Versions.Count == 0)
        {
            return null;
        }

        // Sorting by parsed version makes Lower and Upper the first and last items. E.g. 1.2.0 and
        // 1.10.0 give Lower 1.2.0 and Upper 1.10.0.
        var versions = package.Versions.OrderBy(v => NuGetVersion.Parse(v.Version)).ToList();
        var indexUrl = NugetFeedUrls.RegistrationIndex(Request, package.Name);
        // Description and tags come from the package row, so every version shows those of the most
        // recent indexing. Tags are split on the same characters as when indexed. Stored
        // dependency JSON is parsed and cloned, so the element does not depend on the parsed
        // document.
        return new BaGetterRegistrationIndexResponse
        {
            RegistrationIndexUrl = indexUrl,
            Pages =
            [
                new RegistrationIndexPage
                {
                    // All versions go into a single inline page, whose id is the index address
                    // plus a fragment.
                    PageUrl = indexUrl + "#page/0",
                    Lower = versions[0].Version,
                    Upper = versions[^1].Version,
                    Items = versions.Select(v => new RegistrationIndexPageItem
                    {
                        LeafUrl = NugetFeedUrls.RegistrationLeaf(Request, package.Name, v.Version),
                        PackageContentUrl = NugetFeedUrls.PackageContent(Request, package.Name, v.Version),
                        CatalogEntry = new RegistrationCatalogEntry
                        {
                            Url = NugetFeedUrls.RegistrationLeaf(Request, package.Name, v.Version),
                            PackageId = package.Name,
                            Version = v.Version,
                            Authors = v.Authors,
                            Description = package.Description,
                            Tags = (package.Tags ?? string.Empty).Split([' ', ',', ';'], StringSplitOptions.RemoveEmptyEntries).ToList(),
                            Published = v.CreatedOn,
                            PackageContentUrl = NugetFeedUrls.PackageContent(Request, package.Name, v.Version),
                            DependencyGroups = v.DependencyGroups == null ? null : JsonDocument.Parse(v.DependencyGroups).RootElement.Clone(),
                        },
                    }).ToList(),
                },
            ],
        };
    }

    public async Task<RegistrationLeafResponse?> GetRegistrationLeafOrNullAsync(string packageId, NuGetVersion packageVersion, CancellationToken cancellationToken)
    {
        var package = await FindAsync(_database, packageId, cancellationToken);
        var version = package?.Versions.FirstOrDefault(v => NuGetVersion.Parse(v.Version) == packageVersion);
        // Covers both an unknown package and an unknown version; versions match as parsed NuGet
        // versions.
        if (version == null)
        {
            return null;
        }

        // The package cannot be null here, because the version was found among its versions.
        return new RegistrationLeafResponse
        {
            RegistrationLeafUrl = NugetFeedUrls.RegistrationLeaf(Request, package!.Name, version.Version),
            PackageContentUrl = NugetFeedUrls.PackageContent(Request, package.Name, version.Version),
            Published = version.CreatedOn,
            RegistrationIndexUrl = NugetFeedUrls.RegistrationIndex(Request, package.Name),
        };
    }

    /// <summary>
    /// The package of the id (compared case-insensitively, as NuGet does) with its versions.
    /// </summary>
    internal static Task<EFNugetDependency?> FindAsync(IMasterDatabaseFactory database, string packageId, CancellationToken cancellationToken) =>
        database.QuerySingleAsync<EFNugetDependency>(q => q.FirstOrDefaultAsync(p => p.Name.ToLower() == packageId.ToLower(), cancellationToken),
            q => q.Include(p => p.Versions), cancellationToken: cancellationToken);
}
