/*
 * Lists NuGet packages and their versions, fetches package details, downloads a package file, and
 * deletes packages. Package details are addressed by a string id, version listing and download by
 * an int id, and deletion by package name. Deletion removes either every version or a single named
 * version.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Nuget;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface INugetDependencyListService
{
    Task<ListItemsResult<NugetDependencyListItem>> ListAsync(NugetDependencyListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<NugetDependencyListItem> StreamAsync(NugetDependencyListFilter? filters, ListSortingModel[] sorters);

    /// <summary>
    /// The versions of one package; null when the package id is unknown.
    /// </summary>
    Task<NugetDependencyInfoModel?> GetNugetDependencyInfoModel(string id);

    /// <summary>
    /// Pages through the versions of one package, chosen by its int id, with an optional filter.
    /// </summary>
    Task<ListItemsResult<NugetDependencyVersionListItem>> VersionsListAsync(int nugetDependencyId, NugetDependencyVersionListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    /// <summary>
    /// Returns the package file as a stream together with a file name.
    /// </summary>
    Task<(Stream File, string FileName)> DownloadNugetDependencyAsync(int id);

    Task DeleteAllVersionsOfNugetDependencyAsync(string name);

    Task DeleteNugetDependencyVersionAsync(string name, string version);
}
