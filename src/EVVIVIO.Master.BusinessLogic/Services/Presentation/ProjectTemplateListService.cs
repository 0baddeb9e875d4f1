/*
 * Lets the current user list, read, create and edit project templates and their versions,
 * restricted to the user's access groups. Reads, creation, uploads and activation work on the
 * database directly. Update and delete first call this class's own GetByIdAsync or
 * GetVersionByIdAsync purely as an access check, which throws not found, and then hand the work to
 * IProjectTemplateService. ProjectTemplateService.ToModel maps versions. A new template and its
 * first version are saved in one transaction, and the version is activated in a second.
 */
using System.Runtime.CompilerServices;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.Project;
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
/// Project templates and their versions as the screens and the APIs list and edit them, restricted
/// to the access groups of the current user.
/// </summary>
public class ProjectTemplateListService : IProjectTemplateListService
{
    /// <summary>
    /// Both Author and AuthorName map to CreatedBy, so either column name filters and sorts by the
    /// creator.
    /// </summary>
    private static readonly Dictionary<string, string> TemplateFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Author"] = "CreatedBy",
        ["AuthorName"] = "CreatedBy",
        ["ProjectTemplateType"] = "TemplateType",
        ["ActualVersion"] = "ActiveVersion.CreatedOn",
        ["ActiveVersionNum"] = "ActiveVersion.Version",
        ["AccessGroup"] = "AccessGroup.Name",
    };

    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;
    /// <summary>
    /// Carries out the update and delete operations once this class has checked access.
    /// </summary>
    private readonly IProjectTemplateService _templateService;

    public ProjectTemplateListService(IMasterDatabaseFactory factory, IMasterUser user, IProjectTemplateService templateService)
    {
        _factory = factory;
        _user = user;
        _templateService = templateService;
    }

    /// <summary>
    /// Same query shape as the project list, with the template type added. Null ActiveVersion and
    /// AccessGroup give null columns.
    /// </summary>
    public Task<ListItemsResult<ProjectTemplateListItem>> ListAsync(ProjectTemplateListFilter? filters, ListSortingModel[] sorters, int skip, int take) =>
        _factory.QueryAsync<RpaProjectTemplate, ListItemsResult<ProjectTemplateListItem>>(q => q
            .Search(filters?.SearchTerm, t => t.Name, t => t.Description, t => t.CreatedBy)
            .Filter(filters, TemplateFields)
            .Sort(sorters, "Name", fields: TemplateFields)
            .Select(t => new ProjectTemplateListItem
            {
                Id = t.Id,
                Name = t.Name,
                Description = t.Description,
                Author = t.CreatedBy,
                ProjectTemplateType = t.TemplateType,
                ActualVersion = new ActualVersionInfo
                {
                    ActualVersion = t.ActiveVersion != null ? t.ActiveVersion.Version : null,
                    ActualVersionCreationDate = t.ActiveVersion != null ? t.ActiveVersion.CreatedOn : null,
                },
                AccessGroup = new IdNameItem(t.AccessGroupId, t.AccessGroup != null ? t.AccessGroup.Name : null),
                CreatedOn = t.CreatedOn,
                ModifiedOn = t.ModifiedOn,
            })
            .ToPageAsync(skip, take), user: _user);

    /// <summary>
    /// Calls ListAsync once with skip 0 and take 0 and yields that page's items. The whole result
    /// is loaded before the first item is yielded.
    /// </summary>
    public async IAsyncEnumerable<ProjectTemplateListItem> StreamAsync(ProjectTemplateListFilter? filters, ListSortingModel[] sorters)
    {
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Versions are ordered newest first by semantic value. ActiveVersion is the first mapped
    /// version whose IsActive is set, and null if none is.
    /// </summary>
    public async Task<ProjectTemplateModelEdit> GetByIdAsync(long id, bool ignoreAccessRights = false)
    {
        var template = await _factory.GetByIdAsync<RpaProjectTemplate>(id, q => q.Include(t => t.TemplateVersions), ignoreAccessRights ? null : _user)
                       ?? throw new ItemNotFoundException($"Template {id} not found");
        var versions = template.TemplateVersions.OrderByDescending(v => NuGetVersion.Parse(v.Version)).Select(ProjectTemplateService.ToModel).ToList();
        return new ProjectTemplateModelEdit
        {
            Id = template.Id,
            Name = template.Name,
            Description = template.Description,
            TemplateType = template.TemplateType,
            AccessGroupId = template.AccessGroupId,
            ActiveVersion = versions.FirstOrDefault(v => v.IsActive),
            TemplateVersions = versions,
        };
    }

    /// <summary>
    /// The file is optional here, and HasDependencies is always false for this first version.
    /// </summary>
    public async Task<long?> CreateAsync(ProjectTemplateModelNew model)
    {
        var template = NewTemplate(model.TemplateName, model.Description, model.TemplateType, model.AccessGroupId);
        RpaProjectTemplateVersion? version = null;
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(template);
            if (model.FileStream != null)
            {
                version = await AddVersionAsync(db, template, model.Version, model.Description, model.FileName, false, model.FileType, model.FileStream);
            }

            await db.CommitAsync();
        });
        return await ActivateFirstVersionAsync(template, version);
    }

    /// <summary>
    /// A file is required. A missing name becomes empty, and a missing version becomes "1.0.0". The
    /// version string is stored as given, with no normalization.
    /// </summary>
    public async Task<long?> CreateAsync(ProjectTemplateVersionModel model)
    {
        var template = NewTemplate(model.TemplateName ?? string.Empty, model.Description, model.TemplateType, model.AccessGroupId);
        RpaProjectTemplateVersion? version = null;
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(template);
            version = await AddVersionAsync(db, template, model.Version ?? "1.0.0", model.Description, model.FileName, model.HasDependencies,
                model.FileType, model.FileStream ?? throw new ArgumentException("The version has no file", nameof(model)));
            await db.CommitAsync();
        });
        return await ActivateFirstVersionAsync(template, version);
    }

    /// <summary>
    /// A new template and its active version are saved one after the other: each refers to the other.
    /// </summary>
    private async Task<long?> ActivateFirstVersionAsync(RpaProjectTemplate template, RpaProjectTemplateVersion? version)
    {
        if (version != null)
        {
            await SetActiveVersionAsync(template.Id, version.Id);
        }

        return template.Id;
    }

    /// <summary>
    /// The result of GetByIdAsync is discarded; the call only makes an inaccessible or missing
    /// template throw before the update.
    /// </summary>
    public async Task UpdateAsync(ProjectTemplateModelEdit model)
    {
        await GetByIdAsync(model.Id);
        await _templateService.UpdateAsync(model);
    }

    /// <summary>
    /// Same access check before the delete.
    /// </summary>
    public async Task DeleteByIdAsync(long id)
    {
        await GetByIdAsync(id);
        await _templateService.DeleteByIdAsync(id);
    }

    /// <summary>
    /// Like the project version list: a null filter looks up template 0, all matches are sorted in
    /// memory, and Total counts them before paging.
    /// </summary>
    public async Task<ListItemsResult<ProjectTemplateVersionListItem>> ListVersionsAsync(ProjectTemplateVersionListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        var templateId = filters?.TemplateId ?? 0;
        var template = await _factory.GetByIdAsync<RpaProjectTemplate>(templateId, user: _user) ?? throw new ItemNotFoundException($"Template {templateId} not found");
        var versions = await _factory.QueryAsync<RpaProjectTemplateVersion>(q => q
            .Where(v => v.ProjectTemplateId == templateId)
            .Search(filters?.SearchTerm, v => v.Version, v => v.Description)
            .Filter(filters)
            .ToListAsync());
        var rows = versions.Select(v => new ProjectTemplateVersionListItem
        {
            Id = v.Id,
            Version = NuGetVersion.Parse(v.Version),
            Description = v.Description,
            ActiveVersion = v.Id == template.ActiveVersionId,
            CreatedOn = v.CreatedOn,
        }).AsQueryable();
        // Versions sort by their meaning (1.10 after 1.9), so they are sorted here, not in SQL.
        var sorted = sorters is { Length: > 0 } ? rows.Sort(sorters, "Version", true) : rows.OrderByDescending(r => r.Version);
        // A negative skip counts as 0, and a take of 0 or less returns every row after skip.
        var page = sorted.Skip(Math.Max(skip, 0));
        return new ListItemsResult<ProjectTemplateVersionListItem> { Items = (take > 0 ? page.Take(take) : page).ToList(), Total = versions.Count };
    }

    /// <summary>
    /// Unlike the project version, this model gets no package entries.
    /// </summary>
    public async Task<ProjectTemplateVersionModel> GetVersionByIdAsync(long id, bool ignoreAccessRights = false, CancellationToken cancellationToken = default)
    {
        var version = await _factory.GetByIdAsync<RpaProjectTemplateVersion>(id, q => q.Include(v => v.ProjectTemplate), cancellationToken: cancellationToken)
                      ?? throw new ItemNotFoundException($"Template version {id} not found");
        if (!ignoreAccessRights && !await _user.CheckAccessGroupAsync(version.ProjectTemplate.AccessGroupId))
        {
            throw new ItemNotFoundException($"Template version {id} not found");
        }

        return ProjectTemplateService.ToModel(version);
    }

    /// <exception cref="VersionMustBeHigherException">the version is not higher than every stored one</exception>
    public async Task<ProjectTemplateVersionModel> UploadVersionAsync(ProjectTemplateVersionModel model)
    {
        RpaProjectTemplateVersion version = null!;
        await _factory.RunInTransactionAsync(async db =>
        {
            // A missing template and one outside the user's groups throw the same exception.
            var template = await db.FindAsync<RpaProjectTemplate>(t => t.Id == model.TemplateId, q => q.Include(t => t.TemplateVersions));
            if (template == null || !await _user.CheckAccessGroupAsync(template.AccessGroupId))
            {
                throw new ItemNotFoundException($"Template {model.TemplateId} not found");
            }

            var newVersion = NuGetVersion.Parse(model.Version!);
            // With 1.2.0 stored, an upload of 1.2 or 1.1.9 is rejected, and 1.2.1 is accepted and
            // stored as "1.2.1".
            if (template.TemplateVersions.Any(v => NuGetVersion.Parse(v.Version) >= newVersion))
            {
                throw new VersionMustBeHigherException($"Version {model.Version} must be higher than the versions of template {template.Name}");
            }

            version = await AddVersionAsync(db, template, newVersion.ToNormalizedString(), model.Description, model.FileName, model.HasDependencies, model.FileType,
                model.FileStream ?? throw new ArgumentException("The version has no file", nameof(model)));
            // The new version becomes active on request, or when the template has no active
            // version yet.
            if (model.IsActive || template.ActiveVersionId == null)
            {
                template.ActiveVersion = version;
            }

            template.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });
        return ProjectTemplateService.ToModel(version);
    }

    public async Task<ProjectTemplateVersionModel> UpdateVersionAsync(ProjectTemplateVersionModel model)
    {
        // Used only as an access check; a hidden or missing version throws here.
        await GetVersionByIdAsync(model.Id);
        return await _templateService.UpdateVersionAsync(model);
    }

    public async Task<ProjectTemplateVersionModel> DeleteVersionByIdAsync(long id)
    {
        // The model is read before the delete so it can still be returned afterwards.
        var version = await GetVersionByIdAsync(id);
        await _templateService.DeleteVersionByIdAsync(id);
        return version;
    }

    /// <summary>
    /// A missing template, a version of another template and a template outside the user's groups
    /// all give the same not-found message.
    /// </summary>
    public Task SetActiveVersionAsync(long templateId, long versionId) =>
        _factory.RunInTransactionAsync(async db =>
        {
            var template = await db.FindAsync<RpaProjectTemplate>(t => t.Id == templateId);
            var version = await db.FindAsync<RpaProjectTemplateVersion>(v => v.Id == versionId && v.ProjectTemplateId == templateId);
            if (template == null || version == null || !await _user.CheckAccessGroupAsync(template.AccessGroupId))
            {
                throw new ItemNotFoundException($"Version {versionId} of template {templateId} not found");
            }

            template.ActiveVersionId = version.Id;
            template.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync();
        });

    /// <summary>
    /// CreatedBy is always the current login, whereas a project can take CreatedBy from its model.
    /// </summary>
    private RpaProjectTemplate NewTemplate(string name, string? description, Common.Models.Enums.ProjectTemplateType type, long? accessGroupId) => new()
    {
        Name = name,
        Description = description,
        TemplateType = type,
        AccessGroupId = accessGroupId,
        CreatedBy = _user.Login,
        CreatedOn = DateTime.UtcNow,
    };

    /// <summary>
    /// With no file name given, it builds one from the template name, the version and the
    /// lower-cased file type name; template "Invoices" and version "1.2.0" give "Invoices.1.2.0."
    /// followed by that type name. Unlike the project helper, this one adds the version to the
    /// template's TemplateVersions itself.
    /// </summary>
    private async Task<RpaProjectTemplateVersion> AddVersionAsync(IMasterUnitOfWork db, RpaProjectTemplate template, string version, string? description,
        string? fileName, bool hasDependencies, Common.Enums.FileType fileType, Stream stream)
    {
        var file = await StoredFiles.InsertAsync(db, stream);
        var entity = new RpaProjectTemplateVersion
        {
            Version = version,
            Description = description,
            FileName = string.IsNullOrEmpty(fileName) ? $"{template.Name}.{version}.{fileType.ToString().ToLowerInvariant()}" : fileName,
            HasDependencies = hasDependencies,
            FileType = fileType,
            FileId = file.Id,
            Size = file.Content.LongLength,
            CreatedBy = _user.Login,
            CreatedOn = DateTime.UtcNow,
        };
        template.TemplateVersions.Add(entity);
        return entity;
    }
}
