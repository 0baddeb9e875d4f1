/*
 * Looks up projects and their versions through the database factory, and opens a version's file
 * through StoredFiles by its FileId. Project reads include the active version, all versions and
 * the access group; version reads include their project. GetFileAsync by project and version name
 * first finds the version through FindVersionAsync, then opens that version's file.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// RPA projects and their versions as the system reads them (no access group restriction: the
/// callers check the rights on the project they get).
/// </summary>
public class ProjectService : IProjectService, IVersionedStoredEntityService<RpaProject, RpaProjectVersion>
{
    private readonly IMasterDatabaseFactory _factory;

    public ProjectService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    /// <exception cref="ItemNotFoundException">no project has the id</exception>
    public async Task<RpaProject?> GetByIdAsync(long id) =>
        await _factory.GetByIdAsync<RpaProject>(id, q => q.Include(p => p.ActiveVersion).Include(p => p.ProjectVersions).Include(p => p.AccessGroup))
        ?? throw new ItemNotFoundException($"Project {id} not found");

    /// <summary>
    /// Checks only that a row exists, without loading the project.
    /// </summary>
    public Task<bool> ProjectExistsAsync(long id) => _factory.HasAnyAsync<RpaProject>(p => p.Id == id);

    /// <summary>
    /// A null accessGroupName or isPrivate turns that condition off. A project with no access group
    /// never matches a given group name. Results are ordered by name.
    /// </summary>
    public Task<List<RpaProject>> GetAllAsync(string? accessGroupName, bool? isPrivate) =>
        _factory.QueryAsync<RpaProject>(q => q
            .Where(p => accessGroupName == null || (p.AccessGroup != null && p.AccessGroup.Name == accessGroupName))
            .Where(p => isPrivate == null || p.IsPrivate == isPrivate)
            .OrderBy(p => p.Name)
            .ToListAsync(), q => q.Include(p => p.ActiveVersion).Include(p => p.ProjectVersions).Include(p => p.AccessGroup));

    public Task<RpaProjectVersion?> GetVersionAsync(long id) =>
        _factory.GetByIdAsync<RpaProjectVersion>(id, q => q.Include(v => v.Project));

    /// <summary>
    /// Looks a version up by the id of its stored file, taking the first match.
    /// </summary>
    public Task<RpaProjectVersion?> GetVersionAsync(Guid fileId) =>
        _factory.QuerySingleAsync<RpaProjectVersion>(q => q.FirstOrDefaultAsync(v => v.FileId == fileId), q => q.Include(v => v.Project));

    /// <summary>
    /// Returns the versions of one project, newest first by CreatedOn, without their project.
    /// </summary>
    public Task<List<RpaProjectVersion>> GetVersionsAsync(long projectId) =>
        _factory.QueryAsync<RpaProjectVersion>(q => q.Where(v => v.ProjectId == projectId).OrderByDescending(v => v.CreatedOn).ToListAsync());

    /// <summary>
    /// The project's version of that name, or its active version for null.
    /// </summary>
    public Task<RpaProjectVersion?> FindVersionAsync(long projectId, string? version) =>
        _factory.QuerySingleAsync<RpaProjectVersion>(q => q.FirstOrDefaultAsync(v => v.ProjectId == projectId
                && (version == null ? v.Project.ActiveVersionId == v.Id : v.Version == version)),
            q => q.Include(v => v.Project));

    /// <summary>
    /// Looks the version up by its exact name. A missing version throws ItemNotFoundException
    /// before any file is opened.
    /// </summary>
    public async Task<Stream> GetFileAsync(long projectId, string version)
    {
        var found = await FindVersionAsync(projectId, version) ?? throw new ItemNotFoundException($"Version {version} of project {projectId} not found");
        return await GetFileAsync(found);
    }

    /// <summary>
    /// Opens the stored file the version points to through its FileId.
    /// </summary>
    public Task<Stream> GetFileAsync(RpaProjectVersion version) => StoredFiles.OpenAsync(_factory, version.FileId);
}
