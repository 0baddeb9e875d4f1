/*
 * Lets the current user list, read, create, edit and delete projects and their versions, with
 * every read and write going through the database factory. Changes run in transactions, and
 * FindProjectAsync reports a project outside the user's access groups exactly as it reports a
 * missing one. Version strings are compared as NuGet versions, and an upload must be higher than
 * every stored version of its project. A project and its active version refer to each other, so
 * creating or deleting a project takes two transactions in a fixed order. ToModel builds every
 * version model the methods return.
 */
using System.IO.Compression;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Exceptions.Project;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;
using NuGet.Versioning;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Projects and their versions as the screens and the V2 API list and edit them, restricted to the
/// access groups of the current user. Version files are kept in the database.
/// </summary>
public class ProjectListService : IProjectListService
{
    /// <summary>
    /// Maps the column names the screens send to entity property paths for Filter and Sort. The
    /// keys ignore case, so "author" and "Author" both resolve to CreatedBy.
    /// </summary>
    private static readonly Dictionary<string, string> ProjectFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Author"] = "CreatedBy",
        ["ActualVersion"] = "ActiveVersion.CreatedOn",
        ["ActiveVersionNum"] = "ActiveVersion.Version",
        ["AccessGroup"] = "AccessGroup.Name",
    };

    private readonly IMasterDatabaseFactory _factory;
    /// <summary>
    /// The current user: its Login stamps CreatedBy and ModifiedBy, and its access groups limit
    /// lookups.
    /// </summary>
    private readonly IMasterUser _user;

    public ProjectListService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    /// <summary>
    /// Searches name, description and author, applies the filters, and sorts by Name when no sorter
    /// is given. The projection checks ActiveVersion and AccessGroup for null because a project may
    /// have neither; those columns then come back null.
    /// </summary>
    public Task<ListItemsResult<ProjectListItem>> ListAsync(ProjectListFilter? filters, ListSortingModel[] sorters, int skip, int take) =>
        _factory.QueryAsync<RpaProject, ListItemsResult<ProjectListItem>>(q => q
            .Search(filters?.SearchTerm, p => p.Name, p => p.Description, p => p.CreatedBy)
            .Filter(filters, ProjectFields)
            .Sort(sorters, "Name", fields: ProjectFields)
            .Select(p => new ProjectListItem
            {
                Id = p.Id,
                Name = p.Name,
                Description = p.Description,
                Author = p.CreatedBy,
                ActualVersion = new ActualVersionInfo
                {
                    ActualVersion = p.ActiveVersion != null ? p.ActiveVersion.Version : null,
                    ActualVersionCreationDate = p.ActiveVersion != null ? p.ActiveVersion.CreatedOn : null,
                },
                AccessGroup = new IdNameItem(p.AccessGroupId, p.AccessGroup != null ? p.AccessGroup.Name : null),
                CreatedOn = p.CreatedOn,
                ModifiedOn = p.ModifiedOn,
            })
            .ToPageAsync(skip, take), user: _user);

    /// <summary>
    /// With ignoreAccessRights the lookup gets a null user instead of _user. Versions are ordered
    /// newest first by semantic value, so 2.0.0, 1.10.0, 1.9.0. A stored version string that
    /// NuGetVersion cannot parse makes the whole call throw. Deleted work definitions are left out
    /// of the dependents.
    /// </summary>
    public async Task<ProjectModelEdit> GetByIdAsync(long id, bool ignoreAccessRights = false)
    {
        // Every navigation that the model reads below is included here; a missing project and a
        // hidden one both end in ItemNotFoundException.
        var project = await _factory.GetByIdAsync<RpaProject>(id,
                          q => q.Include(p => p.AccessGroup).Include(p => p.ActiveVersion).Include(p => p.ProjectVersions)
                              .Include(p => p.DependentWorkDefinitions),
                          ignoreAccessRights ? null : _user)
                      ?? throw new ItemNotFoundException($"Project {id} not found");
        return new ProjectModelEdit
        {
            Id = project.Id,
            Name = project.Name,
            Description = project.Description,
            AccessGroupId = project.AccessGroupId,
            AccessGroupName = project.AccessGroup?.Name,
            IsPrivate = project.IsPrivate,
            CreatedBy = project.CreatedBy ?? string.Empty,
            ActiveVersion = project.ActiveVersion == null ? null : ToModel(project.ActiveVersion, project),
            ProjectVersions = project.ProjectVersions.OrderByDescending(v => NuGetVersion.Parse(v.Version)).Select(v => ToModel(v, project)).ToList(),
            DependentWorkDefinitions = project.DependentWorkDefinitions.Where(w => !w.IsDeleted)
                .Select(w => new WorkDefinitionListItem { Id = w.Id, Name = w.Name }).ToList(),
        };
    }

    /// <summary>
    /// CreatedBy falls back to the current login when the model leaves it null or empty. Without a
    /// file the project is saved with no version and no active version.
    /// </summary>
    public async Task<long?> CreateAsync(ProjectModelNew model)
    {
        var project = new RpaProject
        {
            Name = model.ProjectName,
            Description = model.Description,
            AccessGroupId = model.AccessGroupId,
            IsPrivate = model.IsPrivate,
            CreatedBy = string.IsNullOrEmpty(model.CreatedBy) ? _user.Login : model.CreatedBy,
            CreatedOn = DateTime.UtcNow,
        };
        // Declared outside the transaction so that, after the commit, its Id can be passed to
        // SetActiveVersionAsync.
        RpaProjectVersion? version = null;
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(project);
            if (model.FileStream != null)
            {
                // The project's description is reused as the first version's description.
                version = await NewVersionAsync(db, model.Version, model.Description, model.EntryPoint, model.HasDependencies, model.FileType, model.FileStream);
                project.ProjectVersions.Add(version);
            }

            await db.CommitAsync();
        });
        if (version != null)
        {
            // A new project and its active version are saved one after the other: each refers to the other.
            await SetActiveVersionAsync(project.Id, version.Id);
        }

        return project.Id;
    }

    /// <summary>
    /// Changes only the project's own fields; its versions and active version stay as they are.
    /// Lookup goes through FindProjectAsync, so a project outside the user's groups is reported as
    /// not found.
    /// </summary>
    public async Task UpdateAsync(ProjectModelEdit model)
    {
        await _factory.RunInTransactionAsync(async db =>
        {
            var project = await FindProjectAsync(db, model.Id);
            project.Name = model.Name;
            project.Description = model.Description;
            project.AccessGroupId = model.AccessGroupId;
            project.IsPrivate = model.IsPrivate;
            project.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
    }

    /// <exception cref="ReferencesFoundException">work definitions use the project</exception>
    public async Task DeleteByIdAsync(long id)
    {
        // First transaction: any dependent work definition that is not deleted blocks the deletion
        // before anything is changed.
        await _factory.RunInTransactionAsync(async db =>
        {
            var project = await FindProjectAsync(db, id, q => q.Include(p => p.ProjectVersions).Include(p => p.DependentWorkDefinitions));
            var works = project.DependentWorkDefinitions.Where(w => !w.IsDeleted).Select(w => w.Name).ToList();
            if (works.Count > 0)
            {
                throw new ReferencesFoundException();
            }

            // The project and its active version point at each other: the link is cut and saved first.
            project.ActiveVersionId = null;
            project.ActiveVersion = null;
            // This commit comes before the second transaction. If that second transaction fails,
            // the project remains, with its versions but no active version.
            await db.CommitAsync();
        });
        await _factory.RunInTransactionAsync(async db =>
        {
            // The project is reloaded with its versions. The loop runs over a ToList copy so that
            // deleting versions cannot disturb the collection being enumerated.
            var project = await FindProjectAsync(db, id, q => q.Include(p => p.ProjectVersions));
            foreach (var version in project.ProjectVersions.ToList())
            {
                // Each version's stored file goes first, then the version row. The project row is
                // deleted last, and all of this goes in one commit.
                await StoredFiles.DeleteAsync(db, version.FileId);
                db.Delete(version);
            }

            db.Delete(project);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// A null filter or ProjectId looks up project 0. The project lookup honours the user's access
    /// groups and supplies ActiveVersionId for the active flag. All matching versions are read into
    /// memory.
    /// </summary>
    public async Task<ListItemsResult<ProjectVersionListItem>> ListVersionsAsync(ProjectVersionListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        var projectId = filters?.ProjectId ?? 0;
        var project = await _factory.GetByIdAsync<RpaProject>(projectId, user: _user) ?? throw new ItemNotFoundException($"Project {projectId} not found");
        var versions = await _factory.QueryAsync<RpaProjectVersion>(q => q
            .Where(v => v.ProjectId == projectId)
            .Search(filters?.SearchTerm, v => v.Version, v => v.Description)
            .Filter(filters)
            .ToListAsync());
        var rows = versions.Select(v => new ProjectVersionListItem
        {
            Id = v.Id,
            Version = NuGetVersion.Parse(v.Version),
            Description = v.Description,
            ActiveVersion = v.Id == project.ActiveVersionId,
            CreatedOn = v.CreatedOn,
        }).AsQueryable();
        // Versions sort by their meaning (1.10 after 1.9), so they are sorted here, not in SQL.
        var sorted = sorters is { Length: > 0 } ? rows.Sort(sorters, "Version", true) : rows.OrderByDescending(r => r.Version);
        // A negative skip counts as 0, and a take of 0 or less returns everything after skip.
        // Total counts every match before paging: 25 versions with skip 20 and take 10 give 5
        // items and a Total of 25.
        var page = sorted.Skip(Math.Max(skip, 0));
        return new ListItemsResult<ProjectVersionListItem>
        {
            Items = (take > 0 ? page.Take(take) : page).ToList(),
            Total = versions.Count,
        };
    }

    /// <summary>
    /// The version is loaded without a user, and the access check on its project follows, so a
    /// hidden version gets the same not-found message as a missing one.
    /// </summary>
    public async Task<ProjectVersionModel> GetVersionByIdAsync(long id, bool ignoreAccessRights = false, CancellationToken cancellationToken = default)
    {
        var version = await _factory.GetByIdAsync<RpaProjectVersion>(id, q => q.Include(v => v.Project), cancellationToken: cancellationToken)
                      ?? throw new ItemNotFoundException($"Project version {id} not found");
        if (!ignoreAccessRights && !await _user.CheckAccessGroupAsync(version.Project.AccessGroupId))
        {
            throw new ItemNotFoundException($"Project version {id} not found");
        }

        var model = ToModel(version, version.Project);
        // Package entries are filled only on the ignoreAccessRights path, which opens the stored
        // file and disposes it once the entries are listed.
        if (ignoreAccessRights)
        {
            await using var file = await StoredFiles.OpenAsync(_factory, version.FileId);
            model.PackageEntries = ListEntries(file);
        }

        return model;
    }

    /// <summary>
    /// Proposes the next version by bumping the patch of the highest stored one. With 1.9.0 and
    /// 1.10.0 stored it gives 1.10.1, and 2.0.0-beta gives 2.0.1 because the label is dropped. With
    /// no versions DefaultIfEmpty yields null, and the proposal is 1.0.0. Description and entry
    /// point are copied from the active version, or are null if there is none.
    /// </summary>
    public async Task<ProjectVersionModelNew> CreateVersionAsync(long projectId)
    {
        var project = await _factory.GetByIdAsync<RpaProject>(projectId, q => q.Include(p => p.ProjectVersions), _user)
                      ?? throw new ItemNotFoundException($"Project {projectId} not found");
        var highest = project.ProjectVersions.Select(v => NuGetVersion.Parse(v.Version)).DefaultIfEmpty().Max();
        var active = project.ProjectVersions.FirstOrDefault(v => v.Id == project.ActiveVersionId);
        return new ProjectVersionModelNew
        {
            ProjectId = projectId,
            Version = highest == null ? "1.0.0" : new NuGetVersion(highest.Major, highest.Minor, highest.Patch + 1).ToNormalizedString(),
            Description = active?.Description,
            EntryPoint = active?.EntryPoint,
        };
    }

    /// <exception cref="VersionMustBeHigherException">the version is not higher than every stored one</exception>
    public async Task<ProjectVersionModel> UploadVersionAsync(ProjectVersionModel model)
    {
        // Assigned inside the transaction and read after it returns.
        RpaProject project = null!;
        RpaProjectVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            project = await FindProjectAsync(db, model.ProjectId, q => q.Include(p => p.ProjectVersions));
            var newVersion = NuGetVersion.Parse(model.Version);
            // The comparison is semantic. With 1.2.0 stored, the values 1.2, 1.2.0 and 1.1.9 are
            // rejected and 1.2.1 is accepted.
            if (project.ProjectVersions.Any(v => NuGetVersion.Parse(v.Version) >= newVersion))
            {
                throw new VersionMustBeHigherException($"Version {model.Version} must be higher than the versions of project {project.Name}");
            }

            // The normalized string is stored, so an upload of "1.2" is saved as "1.2.0". A
            // missing file throws before the commit.
            version = await NewVersionAsync(db, newVersion.ToNormalizedString(), model.Description, model.EntryPoint, model.HasDependencies, model.FileType,
                model.FileStream ?? throw new ArgumentException("The version has no file", nameof(model)));
            project.ProjectVersions.Add(version);
            // The new version becomes active on request, or when the project has no active version
            // yet, for example one that was created without a file.
            if (model.IsActive || project.ActiveVersionId == null)
            {
                project.ActiveVersion = version;
            }

            project.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return ToModel(version, project);
    }

    /// <summary>
    /// Description is overwritten even with null, while a null EntryPoint keeps the old one.
    /// IsActive true makes the version active; false leaves the project's active version unchanged.
    /// </summary>
    public async Task<ProjectVersionModel> UpdateVersionAsync(ProjectVersionModel model)
    {
        RpaProjectVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            version = await db.FindAsync<RpaProjectVersion>(v => v.Id == model.Id, q => q.Include(v => v.Project))
                      ?? throw new ItemNotFoundException($"Project version {model.Id} not found");
            version.Description = model.Description;
            version.EntryPoint = model.EntryPoint ?? version.EntryPoint;
            version.ModifiedBy = _user.Login;
            if (model.IsActive)
            {
                version.Project.ActiveVersionId = version.Id;
            }

            await db.CommitAsync();
        });
        return ToModel(version, version.Project);
    }

    /// <exception cref="ActiveVersionDeleteException">the version is the active version of its project</exception>
    public async Task<ProjectVersionModel> DeleteVersionByIdAsync(long id)
    {
        RpaProjectVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            version = await db.FindAsync<RpaProjectVersion>(v => v.Id == id, q => q.Include(v => v.Project))
                      ?? throw new ItemNotFoundException($"Project version {id} not found");
            if (version.Project.ActiveVersionId == version.Id)
            {
                throw new ActiveVersionDeleteException(version.ProjectId);
            }

            await StoredFiles.DeleteAsync(db, version.FileId);
            db.Delete(version);
            await db.CommitAsync();
        });
        return ToModel(version, version.Project);
    }

    /// <summary>
    /// The version must belong to the given project; a version id from another project gives not
    /// found. Access is checked through FindProjectAsync. CreateAsync also uses this method to
    /// activate a project's first version.
    /// </summary>
    public async Task<ProjectVersionModel> SetActiveVersionAsync(long projectId, long versionId)
    {
        RpaProject project = null!;
        RpaProjectVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            project = await FindProjectAsync(db, projectId);
            version = await db.FindAsync<RpaProjectVersion>(v => v.Id == versionId && v.ProjectId == projectId)
                      ?? throw new ItemNotFoundException($"Version {versionId} of project {projectId} not found");
            project.ActiveVersionId = version.Id;
            project.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return ToModel(version, project);
    }

    /// <summary>
    /// Stores the stream through StoredFiles inside the caller's unit of work and takes the file's
    /// content length as Size. The caller adds the returned version to the project's
    /// ProjectVersions.
    /// </summary>
    private async Task<RpaProjectVersion> NewVersionAsync(IMasterUnitOfWork db, string version, string? description, string? entryPoint,
        bool hasDependencies, FileType fileType, Stream stream)
    {
        var file = await StoredFiles.InsertAsync(db, stream);
        return new RpaProjectVersion
        {
            Version = version,
            Description = description,
            EntryPoint = entryPoint,
            HasDependencies = hasDependencies,
            FileType = fileType,
            FileId = file.Id,
            Size = file.Content.LongLength,
            CreatedBy = _user.Login,
            CreatedOn = DateTime.UtcNow,
        };
    }

    /// <summary>
    /// Loads the project inside the caller's unit of work, with the includes it is given. A project
    /// outside the user's access groups throws the same exception as a missing one, so callers
    /// cannot tell the two apart.
    /// </summary>
    private async Task<RpaProject> FindProjectAsync(IMasterUnitOfWork db, long id, Func<IQueryable<RpaProject>, IQueryable<RpaProject>>? include = null)
    {
        var project = await db.FindAsync(p => p.Id == id, include) ?? throw new ItemNotFoundException($"Project {id} not found");
        if (!await _user.CheckAccessGroupAsync(project.AccessGroupId))
        {
            throw new ItemNotFoundException($"Project {id} not found");
        }

        return project;
    }

    /// <summary>
    /// The files of a zip package, the choices of the entry point.
    /// </summary>
    private static List<string> ListEntries(Stream file)
    {
        // Entries with an empty Name are directory entries, such as "src/", and are skipped; files
        // keep their full path, such as "src/main.py". A stream that is not a zip archive gives an
        // empty list instead of an error.
        try
        {
            using var archive = new ZipArchive(file, ZipArchiveMode.Read);
            return archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).Select(e => e.FullName).ToList();
        }
        catch (InvalidDataException)
        {
            return [];
        }
    }

    /// <summary>
    /// The project is passed separately to supply the name, the access group and the active flag,
    /// since version.Project is not always loaded.
    /// </summary>
    private static ProjectVersionModel ToModel(RpaProjectVersion version, RpaProject project) => new()
    {
        Id = version.Id,
        ProjectId = version.ProjectId,
        ProjectName = project.Name,
        AccessGroupId = project.AccessGroupId,
        Version = version.Version,
        Description = version.Description,
        EntryPoint = version.EntryPoint,
        IsActive = project.ActiveVersionId == version.Id,
        HasDependencies = version.HasDependencies,
        FileType = version.FileType,
        CreatedBy = version.CreatedBy,
        CreatedOn = version.CreatedOn,
    };
}
