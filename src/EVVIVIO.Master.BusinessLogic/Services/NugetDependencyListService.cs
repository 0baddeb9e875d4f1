/*
 * Serves the NuGet package screens: package list, package details, version list, download and
 * deletion. The lists load whole rows into memory and then run the shared search, filter, sort and
 * paging extensions over an in-memory queryable. Versions are compared by parsing them with
 * NuGetVersion, not as text. Deletion runs in one transaction that removes each version's stored
 * file and row, and the package row once none of its versions remain.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Nuget;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Infrastructure;
using Microsoft.EntityFrameworkCore;
using NuGet.Versioning;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The screens of the NuGet feed: its packages and their versions (the lists are built in memory,
/// the feed being small), download and delete.
/// </summary>
public class NugetDependencyListService : INugetDependencyListService
{
    private readonly IMasterDatabaseFactory _database;

    public NugetDependencyListService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public async Task<ListItemsResult<NugetDependencyListItem>> ListAsync(NugetDependencyListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Loads every package with its versions, their authors and the package tags. AsSplitQuery
        // fetches the collections in separate queries instead of one wide join.
        var packages = await _database.QueryAsync<EFNugetDependency>(q => q.ToListAsync(),
            q => q.Include(p => p.Versions).ThenInclude(v => v.NugetAuthors).Include(p => p.NugetTags).AsSplitQuery());
        // The author and tag filters choose by id: the authors of the last version, the package's tags.
        var authorIds = filters.Ids(nameof(NugetDependencyModel.AuthorsId));
        var tagIds = filters.Ids(nameof(NugetDependencyModel.TagsId));
        // The latest version is chosen by semantic version, so 1.10.0 beats 1.9.0, which a string
        // comparison would rank lower.
        return await packages
            .Where(p => authorIds.Count == 0 || p.Versions.MaxBy(v => NuGetVersion.Parse(v.Version))!.NugetAuthors.Any(a => authorIds.Contains(a.Id)))
            .Where(p => tagIds.Count == 0 || p.NugetTags.Any(t => tagIds.Contains(t.Id)))
            .Select(ToItem).AsQueryable().SearchAll(filters).Filter(filters)
            .Sort(sorters, nameof(NugetDependencyListItem.Name)).ToPageAsync(skip, take);
    }

    public async IAsyncEnumerable<NugetDependencyListItem> StreamAsync(NugetDependencyListFilter? filters, ListSortingModel[] sorters)
    {
        // The whole list is built by one ListAsync call before the first item is yielded, with
        // skip and take both 0.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public async Task<NugetDependencyInfoModel?> GetNugetDependencyInfoModel(string id)
    {
        var package = await FindAsync(id);
        return package == null
            ? null
            : new NugetDependencyInfoModel
            {
                Id = package.Id,
                Name = package.Name,
                Description = package.Description,
                Tags = Split(package.Tags, ' ', ',', ';'),
                Versions = package.Versions.OrderByDescending(v => NuGetVersion.Parse(v.Version)).Select(v => v.Version).ToArray(),
            };
    }

    public async Task<ListItemsResult<NugetDependencyVersionListItem>> VersionsListAsync(int nugetDependencyId, NugetDependencyVersionListFilter? filters,
        ListSortingModel[] sorters, int skip, int take)
    {
        var versions = await _database.QueryAsync<EFNugetDependencyVersion>(q => q.Where(v => v.NugetDependencyId == nugetDependencyId).ToListAsync());
        // Version rows of one package. Without sorters they are ordered by CreatedOn with the
        // descending flag set, so the newest come first.
        return await versions.Select(v => new NugetDependencyVersionListItem { Id = v.Id, Version = v.Version, CreatedOn = v.CreatedOn })
            .AsQueryable().SearchAll(filters).Filter(filters)
            .Sort(sorters, nameof(NugetDependencyVersionListItem.CreatedOn), true).ToPageAsync(skip, take);
    }

    /// <exception cref="ItemNotFoundException">no version has the id</exception>
    public async Task<(Stream File, string FileName)> DownloadNugetDependencyAsync(int id)
    {
        var version = await _database.GetByIdAsync<EFNugetDependencyVersion>(id, q => q.Include(v => v.NugetDependency))
                      ?? throw new ItemNotFoundException($"NuGet package version {id} not found");
        // The download name joins package name and version, so Foo with 1.2.0 gives
        // Foo.1.2.0.nupkg. The opened stream goes to the caller, who must dispose it.
        return (await StoredFiles.OpenAsync(_database, version.FileId), $"{version.NugetDependency.Name}.{version.Version}.nupkg");
    }

    /// <exception cref="ItemNotFoundException">no package has the name</exception>
    public Task DeleteAllVersionsOfNugetDependencyAsync(string name) => DeleteAsync(name, null);

    /// <summary>
    /// Deletes the version, and the package with its last version.
    /// </summary>
    /// <exception cref="ItemNotFoundException">the package or the version is unknown</exception>
    public Task DeleteNugetDependencyVersionAsync(string name, string version) =>
        DeleteAsync(name, NuGetVersion.TryParse(version, out var parsed) ? parsed : throw new ItemNotFoundException($"Version {version} of {name} not found"));

    private Task DeleteAsync(string name, NuGetVersion? version) => _database.RunInTransactionAsync(async db =>
    {
        // The name is matched case-insensitively by lowering both sides.
        var package = await db.FindAsync<EFNugetDependency>(p => p.Name.ToLower() == name.ToLower(), q => q.Include(p => p.Versions))
                      ?? throw new ItemNotFoundException($"NuGet package {name} not found");
        // A null version selects every version. Otherwise versions are compared as parsed
        // NuGetVersion values, so 1.0 matches a stored 1.0.0.
        var deleted = package.Versions.Where(v => version == null || NuGetVersion.Parse(v.Version) == version).ToList();
        if (deleted.Count == 0)
        {
            throw new ItemNotFoundException($"Version {version} of {name} not found");
        }

        foreach (var item in deleted)
        {
            // The stored file is removed in the same unit of work as its row, so both go or
            // neither does.
            await StoredFiles.DeleteAsync(db, item.FileId);
            db.Delete(item);
        }

        // The package row goes only when every version was removed. That covers deleting all
        // versions by name, or deleting the last remaining version.
        if (deleted.Count == package.Versions.Count)
        {
            db.Delete(package);
        }

        await db.CommitAsync();
    });

    private Task<EFNugetDependency?> FindAsync(string name) =>
        _database.QuerySingleAsync<EFNugetDependency>(q => q.FirstOrDefaultAsync(p => p.Name.ToLower() == name.ToLower()), q => q.Include(p => p.Versions));

    /// <summary>
    /// Null input gives an empty list; entries are trimmed and empty ones removed.
    /// </summary>
    private static List<string> Split(string? value, params char[] separators) =>
        (value ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static NugetDependencyListItem ToItem(EFNugetDependency package)
    {
        // last is null for a package without versions. LastVersion is then null and Authors empty,
        // and authors are split on commas only.
        var last = package.Versions.MaxBy(v => NuGetVersion.Parse(v.Version));
        return new NugetDependencyListItem
        {
            Id = package.Id,
            Name = package.Name,
            Description = package.Description!,
            LastVersion = last?.Version!,
            Authors = Split(last?.Authors, ','),
            Tags = Split(package.Tags, ' ', ',', ';'),
            CreatedOn = package.CreatedOn,
        };
    }
}
