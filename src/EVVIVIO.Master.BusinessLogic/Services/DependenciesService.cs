/*
 * Keeps a catalogue of dependencies, each with tags and uploaded versions that carry a licence,
 * authors and a stored file. Reads load dependencies or versions with their related rows through
 * WithRelations or VersionRelations. Filtered lists are projected in memory and passed through the
 * shared SearchAll, Filter, Sort and ToPageAsync pipeline via AsQueryable. Each write runs in one
 * transaction: SetTagsAsync, SetAuthorsAsync and LicenseAsync find tags, authors and licences by
 * name and insert missing ones, and CheckedVersion stores versions in NuGet normalized form. The
 * last version is the highest by NuGet version order, not the newest.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;
using NuGet.Versioning;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Dependencies with their tags and uploaded versions (licence, authors, stored file). Tags,
/// licences and authors are shared by name. The lists are built in memory, dependency lists being short.
/// </summary>
public class DependenciesService : IDependenciesService
{
    private readonly IMasterDatabaseFactory _database;

    public DependenciesService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public async Task<ListItemsResult<DependencyListItem>> ListAsync(DependencyListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        // Every dependency is loaded with all its relations before filtering, so the cost grows
        // with the whole table rather than the page.
        var dependencies = await _database.QueryAsync<Dependency>(q => q.ToListAsync(), WithRelations);
        // The author and tag filters choose by id: the authors of the last version, the dependency's tags.
        var authorIds = filter.Ids("AuthorsId");
        var tagIds = filter.Ids("TagsId");
        // A dependency with no versions has no last version and fails a non-empty author filter.
        // ToItem projects before SearchAll and Filter, so these match list-item fields, and the
        // default sort is by Name.
        return await dependencies
            .Where(d => authorIds.Count == 0 || (LastVersion(d)?.DependencyVersionsAuthors.Any(a => authorIds.Contains(a.DependencyAuthorId)) ?? false))
            .Where(d => tagIds.Count == 0 || d.DependenciesTags.Any(t => tagIds.Contains(t.DependencyTagId)))
            .Select(ToItem).AsQueryable().SearchAll(filter).Filter(filter)
            .Sort(sorters, nameof(DependencyListItem.Name)).ToPageAsync(skip, take);
    }

    public async Task<DependenciesListModel> ListAsync(string? nameFilter, int skip, int take)
    {
        // Here the name filter, ordering and paging run in the database query; the filter is a
        // case-insensitive substring match, and Id breaks ties between equal names so pages do not
        // overlap.
        var dependencies = await _database.QueryAsync<Dependency>(q => q
            .Where(d => string.IsNullOrEmpty(nameFilter) || d.Name.ToLower().Contains(nameFilter.ToLower()))
            .OrderBy(d => d.Name).ThenBy(d => d.Id).Page(skip, take).ToListAsync(), WithRelations);
        return new DependenciesListModel
        {
            Dependencies = dependencies.Select(d => new DependencySummaryModel
            {
                Id = d.Id,
                Title = d.Name,
                Description = d.Description,
                LastVersion = LastVersion(d)?.Version,
                Tags = Tags(d),
            }).ToList(),
        };
    }

    public async IAsyncEnumerable<DependencyListItem> StreamAsync(DependencyListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // The whole list is built by ListAsync before the first item is yielded.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public async Task<ListItemsResult<DependencyVersionListItem>> VersionsListAsync(long dependencyId, DependencyVersionListFilter? filter,
        IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        // VersionRelations loads the licence and authors so the projection can read their names.
        var versions = await _database.QueryAsync<DependencyVersion>(q => q.Where(v => v.DependencyId == dependencyId).ToListAsync(), VersionRelations);
        return await versions.Select(v => new DependencyVersionListItem
            {
                Id = v.Id,
                Version = v.Version,
                License = v.License?.Name!,
                Authors = Authors(v),
                CreatedOn = v.CreatedOn,
            })
            .AsQueryable().SearchAll(filter).Filter(filter).Sort(sorters, nameof(DependencyVersionListItem.CreatedOn), true).ToPageAsync(skip, take);
    }

    public async Task<List<DependencyVersionModel>> VersionsListAsync(long dependencyId)
    {
        var versions = await _database.QueryAsync<DependencyVersion>(q => q.Where(v => v.DependencyId == dependencyId).ToListAsync(), VersionRelations);
        // Sorted by parsed NuGet version rather than by string, so 1.10.0 comes before 1.9.0; an
        // unparsable version parses to null, which the default comparer ranks lowest, so it comes
        // last.
        return versions.OrderByDescending(v => Parse(v.Version))
            .Select(v => new DependencyVersionModel { FileId = v.FileId.ToString(), Version = v.Version, License = v.License?.Name, Authors = Authors(v) })
            .ToList();
    }

    public Task<Dependency?> GetAsync(long id) => _database.QuerySingleAsync<Dependency>(q => q.FirstOrDefaultAsync(d => d.Id == id), WithRelations);

    public Task<Dependency?> GetAsync(string name) => _database.QuerySingleAsync<Dependency>(q => q.FirstOrDefaultAsync(d => d.Name == name), WithRelations);

    /// <exception cref="ArgumentException">a dependency of that name exists, or the version is not a version number</exception>
    public async Task CreateAsync(DependencyModelNew model)
    {
        // The name check runs before the transaction and compares names exactly.
        if (await GetAsync(model.Name) != null)
        {
            throw new ArgumentException($"Dependency {model.Name} exists", nameof(model));
        }

        var dependency = new Dependency { Name = model.Name, Description = model.Description, FileType = model.FileType, CreatedOn = DateTime.UtcNow };
        // The dependency, its tags and its first version with licence, authors and file are
        // written before one CommitAsync; an exception from AddVersionAsync is thrown before that
        // commit.
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(dependency);
            await SetTagsAsync(db, dependency, model.Tags);
            await AddVersionAsync(db, dependency, model.Version);
            await db.CommitAsync();
        });
        // The id is known only after the commit and is handed back through the model.
        model.Id = dependency.Id;
    }

    public async Task UpdateAsync(DependencyModelEdit model)
    {
        await _database.RunInTransactionAsync(async db =>
        {
            // Tag links are loaded with their tags because SetTagsAsync compares by
            // DependencyTag.Name.
            var dependency = await db.FindAsync<Dependency>(d => d.Id == model.Id, q => q.Include(d => d.DependenciesTags).ThenInclude(t => t.DependencyTag))
                             ?? throw new ItemNotFoundException($"Dependency {model.Id} not found");
            dependency.Name = model.Name;
            dependency.Description = model.Description;
            dependency.ModifiedOn = DateTime.UtcNow;
            await SetTagsAsync(db, dependency, model.Tags);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Deletes the dependency with its versions and their stored files.
    /// </summary>
    public async Task DeleteAsync(long id)
    {
        await _database.RunInTransactionAsync(async db =>
        {
            // Versions, their author links and the tag links are loaded so they are tracked with
            // the dependency when it is deleted.
            var dependency = await db.FindAsync<Dependency>(d => d.Id == id, q => q.Include(d => d.Versions).ThenInclude(v => v.DependencyVersionsAuthors).Include(d => d.DependenciesTags))
                             ?? throw new ItemNotFoundException($"Dependency {id} not found");
            foreach (var version in dependency.Versions)
            {
                // Each version's stored file is deleted through the same unit of work before the
                // dependency itself.
                await StoredFiles.DeleteAsync(db, version.FileId);
            }

            db.Delete(dependency);
            await db.CommitAsync();
        });
    }

    /// <exception cref="DbUpdateException">the dependency has that version</exception>
    /// <exception cref="ArgumentException">the version is not a version number</exception>
    public async Task UploadVersionAsync(long dependencyId, DependencyVersionModelNew model)
    {
        await _database.RunInTransactionAsync(async db =>
        {
            // Versions are included because CheckedVersion compares the new version against them.
            var dependency = await db.FindAsync<Dependency>(d => d.Id == dependencyId, q => q.Include(d => d.Versions))
                             ?? throw new ItemNotFoundException($"Dependency {dependencyId} not found");
            await AddVersionAsync(db, dependency, model);
            dependency.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
    }

    public async Task<DependencyVersion> GetVersionAsync(long id) =>
        await _database.QuerySingleAsync<DependencyVersion>(q => q.FirstOrDefaultAsync(v => v.Id == id), VersionRelations)
        ?? throw new ItemNotFoundException($"Dependency version {id} not found");

    /// <summary>
    /// Matches the stored string exactly, and stored versions are normalized, so asking for 1.0
    /// does not find 1.0.0.
    /// </summary>
    public async Task<DependencyVersion> GetVersionAsync(string dependencyName, string version) =>
        await _database.QuerySingleAsync<DependencyVersion>(q => q.FirstOrDefaultAsync(v => v.Dependency.Name == dependencyName && v.Version == version), VersionRelations)
        ?? throw new EntityNotFoundException($"Version {version} of dependency {dependencyName} not found");

    /// <exception cref="DbUpdateException">another version of the dependency has that version</exception>
    /// <exception cref="ArgumentException">the version is not a version number</exception>
    public async Task UpdateVersionAsync(DependencyVersionModelEdit model)
    {
        await _database.RunInTransactionAsync(async db =>
        {
            var version = await db.FindAsync<DependencyVersion>(v => v.Id == model.Id,
                              q => q.Include(v => v.Dependency).ThenInclude(d => d.Versions).Include(v => v.DependencyVersionsAuthors).ThenInclude(a => a.DependencyAuthor))
                          ?? throw new ItemNotFoundException($"Dependency version {model.Id} not found");
            // A null version leaves the version unchanged; any other differing value goes through
            // CheckedVersion against all versions of the dependency, this one included.
            if (model.Version != null && model.Version != version.Version)
            {
                version.Version = CheckedVersion(version.Dependency, model.Version);
            }

            // The licence is always replaced, so a null or blank name clears it.
            version.License = await LicenseAsync(db, model.License);
            await SetAuthorsAsync(db, version, model.Authors);
            version.Dependency.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Opens the version's stored file by its FileId.
    /// </summary>
    public Task<Stream> GetFileAsync(DependencyVersion dependencyVersion) => StoredFiles.OpenAsync(_database, dependencyVersion.FileId);

    /// <summary>
    /// AsSplitQuery loads the tag and version collections in separate SQL queries instead of one
    /// join that would multiply rows across the two collections.
    /// </summary>
    private static IQueryable<Dependency> WithRelations(IQueryable<Dependency> query) => query
        .Include(d => d.DependenciesTags).ThenInclude(t => t.DependencyTag)
        .Include(d => d.Versions).ThenInclude(v => v.DependencyVersionsAuthors).ThenInclude(a => a.DependencyAuthor)
        .AsSplitQuery();

    private static IQueryable<DependencyVersion> VersionRelations(IQueryable<DependencyVersion> query) => query
        .Include(v => v.Dependency).Include(v => v.License)
        .Include(v => v.DependencyVersionsAuthors).ThenInclude(a => a.DependencyAuthor);

    /// <summary>
    /// The initializer runs in order, so CheckedVersion throws for an invalid or duplicate version
    /// before the licence is looked up and before the file is stored; storing the file first gives
    /// its id to FileId.
    /// </summary>
    private static async Task AddVersionAsync(IMasterUnitOfWork db, Dependency dependency, DependencyVersionModelNew model)
    {
        var version = new DependencyVersion
        {
            Dependency = dependency,
            Version = CheckedVersion(dependency, model.Version),
            License = await LicenseAsync(db, model.License),
            FileId = (await StoredFiles.InsertAsync(db, model.FileStream)).Id,
            CreatedOn = DateTime.UtcNow,
        };
        db.Insert(version);
        // Authors are linked only after the version has been inserted.
        await SetAuthorsAsync(db, version, model.Authors);
    }

    private static string CheckedVersion(Dependency dependency, string version)
    {
        // Normalizing turns "1.0" into "1.0.0". The check below compares parsed versions, so 1.0
        // clashes with a stored 1.0.0, while stored versions that do not parse give null and never
        // equal a parsed one.
        var normalized = Parse(version)?.ToNormalizedString() ?? throw new ArgumentException($"{version} is not a version number", nameof(version));
        if (dependency.Versions.Any(v => Parse(v.Version) == Parse(normalized)))
        {
            throw new DbUpdateException($"Dependency {dependency.Name} has version {normalized}");
        }

        return normalized;
    }

    /// <summary>
    /// Links the dependency to exactly the named tags (a comma-separated entry names several).
    /// </summary>
    private static async Task SetTagsAsync(IMasterUnitOfWork db, Dependency dependency, IEnumerable<string> tags)
    {
        // Example: links to tags a and b with input ["b, c"] remove a, keep b and add c.
        var names = Names(tags).ToList();
        foreach (var link in dependency.DependenciesTags.Where(l => !names.Contains(l.DependencyTag.Name)).ToList())
        {
            // Only the link is removed; the tag row itself is not deleted here.
            dependency.DependenciesTags.Remove(link);
        }

        // Names are distinct, so a tag inserted in this loop is never looked up again within the
        // same call.
        foreach (var name in names.Except(dependency.DependenciesTags.Select(l => l.DependencyTag.Name)))
        {
            // The lookup is by exact name; a missing tag is inserted and linked in the same unit
            // of work.
            var tag = await db.FindAsync<DependencyTag>(t => t.Name == name);
            if (tag == null)
            {
                tag = new DependencyTag { Name = name };
                db.Insert(tag);
            }

            dependency.DependenciesTags.Add(new DependencyDependencyTag { Dependency = dependency, DependencyTag = tag });
        }
    }

    /// <summary>
    /// Links the version to exactly the named authors (a comma-separated entry names several).
    /// </summary>
    private static async Task SetAuthorsAsync(IMasterUnitOfWork db, DependencyVersion version, IEnumerable<string> authors)
    {
        // Same scheme as SetTagsAsync, applied to the version's author links.
        var names = Names(authors).ToList();
        foreach (var link in version.DependencyVersionsAuthors.Where(l => !names.Contains(l.DependencyAuthor.Name)).ToList())
        {
            version.DependencyVersionsAuthors.Remove(link);
        }

        foreach (var name in names.Except(version.DependencyVersionsAuthors.Select(l => l.DependencyAuthor.Name)))
        {
            var author = await db.FindAsync<DependencyAuthor>(a => a.Name == name);
            if (author == null)
            {
                author = new DependencyAuthor { Name = name };
                db.Insert(author);
            }

            version.DependencyVersionsAuthors.Add(new DependencyVersionAuthor { DependencyVersion = version, DependencyAuthor = author });
        }
    }

    private static async Task<DependencyLicense?> LicenseAsync(IMasterUnitOfWork db, string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // The name is trimmed before the lookup, so a name with surrounding spaces finds the same
        // licence as the trimmed one.
        name = name.Trim();
        var license = await db.FindAsync<DependencyLicense>(l => l.Name == name);
        if (license == null)
        {
            license = new DependencyLicense { Name = name };
            db.Insert(license);
        }

        return license;
    }

    /// <summary>
    /// Null gives no names. Entries are split on commas, trimmed, stripped of blank parts and
    /// deduplicated case-sensitively: ["a, b", "b", " "] gives a and b, while "A" and "a" stay
    /// separate.
    /// </summary>
    private static IEnumerable<string> Names(IEnumerable<string>? names) =>
        (names ?? []).SelectMany(n => n.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Distinct(StringComparer.Ordinal);

    private static NuGetVersion? Parse(string version) => NuGetVersion.TryParse(version, out var parsed) ? parsed : null;

    /// <summary>
    /// Highest by parsed NuGet version; null when there are no versions.
    /// </summary>
    private static DependencyVersion? LastVersion(Dependency dependency) => dependency.Versions.MaxBy(v => Parse(v.Version));

    private static List<string> Tags(Dependency dependency) => dependency.DependenciesTags.Select(t => t.DependencyTag.Name).ToList();

    private static List<string> Authors(DependencyVersion version) =>
        version.DependencyVersionsAuthors.Select(a => a.DependencyAuthor.Name).ToList();

    private static DependencyListItem ToItem(Dependency dependency)
    {
        // LastVersion and Authors come from the same last version; with no versions LastVersion is
        // null and Authors is empty.
        var last = LastVersion(dependency);
        return new DependencyListItem
        {
            Id = dependency.Id,
            Name = dependency.Name,
            Description = dependency.Description!,
            LastVersion = last?.Version!,
            FileType = dependency.FileType!,
            Authors = last == null ? [] : Authors(last),
            Tags = Tags(dependency),
            CreatedOn = dependency.CreatedOn,
            ModifiedOn = dependency.ModifiedOn,
        };
    }
}
