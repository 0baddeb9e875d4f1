using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Dependencies (libraries robots use) and their uploaded versions.
/// </summary>
public interface IDependenciesService
{
    Task<ListItemsResult<DependencyListItem>> ListAsync(
        DependencyListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    /// <summary>
    /// A page of dependencies whose name contains the filter, for the V1 API.
    /// </summary>
    Task<DependenciesListModel> ListAsync(string? nameFilter, int skip, int take);

    IAsyncEnumerable<DependencyListItem> StreamAsync(DependencyListFilter? filter, IEnumerable<ListSortingModel>? sorters);

    Task<ListItemsResult<DependencyVersionListItem>> VersionsListAsync(
        long dependencyId,
        DependencyVersionListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    /// <summary>
    /// Every version of the dependency, for the V1 API.
    /// </summary>
    Task<List<DependencyVersionModel>> VersionsListAsync(long dependencyId);

    Task<Dependency?> GetAsync(long id);

    Task<Dependency?> GetAsync(string name);

    /// <summary>
    /// Creates the dependency with its first version; fills in the model's Id.
    /// </summary>
    Task CreateAsync(DependencyModelNew model);

    Task UpdateAsync(DependencyModelEdit model);

    Task DeleteAsync(long id);

    Task UploadVersionAsync(long dependencyId, DependencyVersionModelNew model);

    /// <summary>
    /// The version with its dependency loaded.
    /// </summary>
    Task<DependencyVersion> GetVersionAsync(long id);

    /// <summary>
    /// The named version of the named dependency, with its dependency loaded.
    /// </summary>
    /// <exception cref="EVVIVIO.Master.BusinessLogic.Exceptions.EntityNotFoundException">no such version</exception>
    Task<DependencyVersion> GetVersionAsync(string dependencyName, string version);

    Task UpdateVersionAsync(DependencyVersionModelEdit model);

    /// <summary>
    /// The stored file of the version.
    /// </summary>
    Task<Stream> GetFileAsync(DependencyVersion dependencyVersion);
}
