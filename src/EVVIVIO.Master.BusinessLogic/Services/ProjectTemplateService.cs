/*
 * Reads, edits and deletes project templates and their versions. Each write runs in its own
 * RunInTransactionAsync and is saved by CommitAsync. Deleting a template takes two transactions:
 * the first clears the active version link, the second deletes the version files, the versions and
 * the template. When no version name is given, the latest version is chosen by NuGet version
 * order. Files are opened and deleted through StoredFiles by FileId.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.ProjectTemplate;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;
using NuGet.Versioning;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Project templates and their versions (no access group restriction: the callers check the rights
/// on the template they get). Version files are kept in the database.
/// </summary>
public class ProjectTemplateService : IProjectTemplateService
{
    private readonly IMasterDatabaseFactory _factory;

    public ProjectTemplateService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    public Task<RpaProjectTemplate?> GetByIdAsync(long id) =>
        _factory.GetByIdAsync<RpaProjectTemplate>(id, q => q.Include(t => t.ActiveVersion).Include(t => t.TemplateVersions).Include(t => t.AccessGroup));

    /// <summary>
    /// A null templateType lists every type. Results are ordered by name and include the active
    /// version, all versions and the access group.
    /// </summary>
    public Task<List<RpaProjectTemplate>> GetAllAsync(ProjectTemplateType? templateType = null) =>
        _factory.QueryAsync<RpaProjectTemplate>(q => q.Where(t => templateType == null || t.TemplateType == templateType).OrderBy(t => t.Name).ToListAsync(),
            q => q.Include(t => t.ActiveVersion).Include(t => t.TemplateVersions).Include(t => t.AccessGroup));

    /// <summary>
    /// Checks existence by id without loading the template.
    /// </summary>
    public Task<bool> TemplateExistsAsync(long templateId) => _factory.HasAnyAsync<RpaProjectTemplate>(t => t.Id == templateId);

    /// <summary>
    /// Checks existence by exact name.
    /// </summary>
    public Task<bool> TemplateExistsAsync(string templateName) => _factory.HasAnyAsync<RpaProjectTemplate>(t => t.Name == templateName);

    public Task UpdateAsync(ProjectTemplateModelEdit model) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // A missing template throws inside the transaction, so nothing is saved.
            var template = await db.FindAsync<RpaProjectTemplate>(t => t.Id == model.Id) ?? throw new ItemNotFoundException($"Template {model.Id} not found");
            template.Name = model.Name;
            template.Description = model.Description;
            template.TemplateType = model.TemplateType;
            template.AccessGroupId = model.AccessGroupId;
            // ModifiedOn is set in UTC on every edit. Versions are not touched here.
            template.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });

    public async Task<RpaProjectTemplate> DeleteByIdAsync(long id)
    {
        // Assigned inside the lambdas, so the deleted template can be returned after both
        // transactions.
        RpaProjectTemplate template = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            template = await db.FindAsync<RpaProjectTemplate>(t => t.Id == id, q => q.Include(t => t.TemplateVersions))
                       ?? throw new ItemNotFoundException($"Template {id} not found");
            // The template and its active version point at each other: the link is cut and saved first.
            template.ActiveVersionId = null;
            // The navigation is cleared as well as the key, so the tracked reference cannot set
            // the key again when changes are saved.
            template.ActiveVersion = null;
            await db.CommitAsync();
        });
        // The template is loaded again after the first commit. If this transaction fails, the
        // template is left with no active version but keeps all its versions.
        await _factory.RunInTransactionAsync(async db =>
        {
            template = await db.FindAsync<RpaProjectTemplate>(t => t.Id == id, q => q.Include(t => t.TemplateVersions))
                       ?? throw new ItemNotFoundException($"Template {id} not found");
            // ToList copies the versions because deleting them changes the collection. Each
            // version's stored file is deleted along with its row.
            foreach (var version in template.TemplateVersions.ToList())
            {
                await StoredFiles.DeleteAsync(db, version.FileId);
                db.Delete(version);
            }

            // The template is deleted last, after its versions, in the same commit.
            db.Delete(template);
            await db.CommitAsync();
        });
        return template;
    }

    public Task<RpaProjectTemplateVersion?> GetVersionAsync(long id) =>
        _factory.GetByIdAsync<RpaProjectTemplateVersion>(id, q => q.Include(v => v.ProjectTemplate));

    public Task<RpaProjectTemplateVersion?> GetVersionAsync(Guid fileId) =>
        _factory.QuerySingleAsync<RpaProjectTemplateVersion>(q => q.FirstOrDefaultAsync(v => v.FileId == fileId), q => q.Include(v => v.ProjectTemplate));

    public async Task<RpaProjectTemplateVersion?> FindVersionAsync(long templateId, string? version = null)
    {
        // All versions are loaded into memory because ordering by semantic version happens in
        // .NET, not in the database.
        var versions = await _factory.QueryAsync<RpaProjectTemplateVersion>(q => q.Where(v => v.ProjectTemplateId == templateId).ToListAsync(),
            q => q.Include(v => v.ProjectTemplate));
        // With no name, MaxBy compares parsed NuGet versions, so "1.10.0" beats "1.9.0" even
        // though it sorts lower as a string. A string NuGetVersion cannot parse makes Parse throw,
        // and no versions gives null.
        return version == null
            ? versions.MaxBy(v => NuGetVersion.Parse(v.Version))
            : versions.FirstOrDefault(v => v.Version == version);
    }

    public async Task<ProjectTemplateVersionModel> UpdateVersionAsync(ProjectTemplateVersionModel model)
    {
        RpaProjectTemplateVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            version = await db.FindAsync<RpaProjectTemplateVersion>(v => v.Id == model.Id, q => q.Include(v => v.ProjectTemplate))
                      ?? throw new ItemNotFoundException($"Template version {model.Id} not found");
            version.Description = model.Description;
            // IsActive true makes this the active version. False leaves the current active version
            // as it is.
            if (model.IsActive)
            {
                version.ProjectTemplate.ActiveVersionId = version.Id;
            }

            await db.CommitAsync();
        });
        // Built from the tracked version after the commit, so IsActive reflects the new link.
        return ToModel(version);
    }

    /// <exception cref="ActiveTemplateVersionDeleteException">the version is the active version of its template</exception>
    public async Task<RpaProjectTemplate> DeleteVersionByIdAsync(long id)
    {
        RpaProjectTemplateVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            version = await db.FindAsync<RpaProjectTemplateVersion>(v => v.Id == id, q => q.Include(v => v.ProjectTemplate))
                      ?? throw new ItemNotFoundException($"Template version {id} not found");
            // The active version is refused by throwing inside the transaction, so neither the
            // file nor the row is deleted.
            if (version.ProjectTemplate.ActiveVersionId == version.Id)
            {
                throw new ActiveTemplateVersionDeleteException(version.ProjectTemplateId);
            }

            // The stored file and the version row are removed in the same commit.
            await StoredFiles.DeleteAsync(db, version.FileId);
            db.Delete(version);
            await db.CommitAsync();
        });
        // Returns the parent template that the Include loaded with the version.
        return version.ProjectTemplate;
    }

    public async Task<Stream> GetFileAsync(long templateId, string version)
    {
        // Looks the version up by exact name. A missing one throws ItemNotFoundException.
        var found = await FindVersionAsync(templateId, version) ?? throw new ItemNotFoundException($"Version {version} of template {templateId} not found");
        return await GetFileAsync(found);
    }

    public Task<Stream> GetFileAsync(RpaProjectTemplateVersion version) => StoredFiles.OpenAsync(_factory, version.FileId);

    /// <summary>
    /// Works even when ProjectTemplate is not loaded: name and access group become null, the type
    /// becomes its default and IsActive becomes false.
    /// </summary>
    internal static ProjectTemplateVersionModel ToModel(RpaProjectTemplateVersion version) => new()
    {
        Id = version.Id,
        TemplateId = version.ProjectTemplateId,
        TemplateName = version.ProjectTemplate?.Name,
        TemplateType = version.ProjectTemplate?.TemplateType ?? default,
        AccessGroupId = version.ProjectTemplate?.AccessGroupId,
        FileName = version.FileName,
        Version = version.Version,
        Description = version.Description,
        IsActive = version.ProjectTemplate?.ActiveVersionId == version.Id,
        HasDependencies = version.HasDependencies,
        FileType = version.FileType,
        ProjectTemplate = version.ProjectTemplate,
    };
}
