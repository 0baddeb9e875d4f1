/*
 * Adapts project data for the projects pages. The synchronous methods block on the async factory
 * and IProjectListService calls with GetAwaiter().GetResult(), while the async ones await them.
 * Lists and single reads go straight to the database factory, with access checks against the
 * current user or the user passed in. Creates, edits and deletes are passed on to
 * IProjectListService, and AutoMapper turns a project into the view model.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Interfaces;
using Master.Requests;
using Master.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The projects screen over the projects list service, restricted to the access groups of the current user.
/// </summary>
public class ProjectsService : IProjectsService
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;
    private readonly IProjectListService _projects;
    private readonly IMapper _mapper;

    public ProjectsService(IMasterDatabaseFactory factory, IMasterUser user, IProjectListService projects, IMapper mapper)
    {
        _factory = factory;
        _user = user;
        _projects = projects;
        _mapper = mapper;
    }

    public ListItemsResult<ProjectViewModelTable> SelectForIndex(IndexPageRequest request, IReadOnlyList<ProjectViewModelFilter> filters)
    {
        // The request's access group is used only when some filter carries that same id. For
        // example, filters with group 7 and a request for 7 list only group 7, while a request for
        // 8 lists all groups.
        var group = filters.Any(f => f.AccessGroupId != null && f.AccessGroupId == request.AccessGroupId) ? request.AccessGroupId : null;
        // With no sort column the sorters are empty, so Sort falls back to "Name".
        ListSortingModel[] sorters = request.SortColumn == null ? [] : [new ListSortingModel { Field = request.SortColumn, Dir = request.SortType }];
        // Page is counted from 1: page 3 with a page size of 20 skips 40 rows.
        return _factory.QueryAsync<RpaProject, ListItemsResult<ProjectViewModelTable>>(q => q
            .Where(p => group == null || p.AccessGroupId == group)
            .Search(request.SearchTerm, p => p.Name, p => p.Description, p => p.CreatedBy)
            .Sort(sorters, "Name")
            .Select(p => new ProjectViewModelTable
            {
                Id = p.Id,
                Name = p.Name,
                Description = p.Description,
                Author = p.CreatedBy,
                ActiveVersionId = p.ActiveVersionId,
                ActiveVersion = p.ActiveVersion != null ? p.ActiveVersion.Version : null,
                AccessGroupName = p.AccessGroup != null ? p.AccessGroup.Name : null,
            })
            .ToPageAsync((request.Page - 1) * request.PageSize, request.PageSize), user: _user).GetAwaiter().GetResult();
    }

    public async Task<ProjectViewModelIndex> GetByIdForViewEditProcess(long id)
    {
        try
        {
            // A project that doesn't exist gives null instead of the ItemNotFoundException.
            return _mapper.Map<ProjectViewModelIndex>(await _projects.GetByIdAsync(id));
        }
        catch (ItemNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    /// Both ids must match, so a version id that belongs to another project gives null.
    /// </summary>
    public RpaProjectVersion GetDefaultProjectVersion(long projectId, long projectVersionId) =>
        _factory.QuerySingleAsync<RpaProjectVersion>(q => q.FirstOrDefaultAsync(v => v.Id == projectVersionId && v.ProjectId == projectId))
            .GetAwaiter().GetResult();

    public IMasterUser GetCurrentUser() => _user;

    /// <summary>
    /// Blocks until the access check on that group finishes for the given user.
    /// </summary>
    public bool TestAccessRightUserForGroup(long accessGroupId, IMasterUser user) =>
        user.CheckAccessGroupAsync(accessGroupId).GetAwaiter().GetResult();

    public bool? IsAuthorizedForEdit(IMasterUser user, long projectId)
    {
        var project = _factory.GetByIdAsync<RpaProject>(projectId).GetAwaiter().GetResult();
        // Null when the project doesn't exist. Otherwise, whether the user has ProjectsEdit on the
        // project's access group.
        return project == null ? null : user.CheckAccessGroupAsync(project.AccessGroupId, PermissionEnum.ProjectsEdit).GetAwaiter().GetResult();
    }

    public async Task<RpaProjectVersion> SelectByIdProject(long projectVersionId)
    {
        var version = await _factory.GetByIdAsync<RpaProjectVersion>(projectVersionId, q => q.Include(v => v.Project));
        // Null both when the version is missing and when the current user fails the access check
        // on its project's group.
        return version != null && await _user.CheckAccessGroupAsync(version.Project.AccessGroupId) ? version : null;
    }

    /// <summary>
    /// Refused (ActiveVersionDeleteException) for the active version of its project.
    /// </summary>
    public bool DeleteProjectVersion(long projectVersionId)
    {
        // Any failure comes out as an exception, so a return value is always true.
        _projects.DeleteVersionByIdAsync(projectVersionId).GetAwaiter().GetResult();
        return true;
    }

    /// <summary>
    /// GetValueOrDefault turns a null id from CreateAsync into 0.
    /// </summary>
    public async Task<long> AddAsync(ProjectViewModelIndex model) =>
        (await _projects.CreateAsync(new ProjectModelNew
        {
            ProjectName = model.Name,
            Description = model.Description,
            AccessGroupId = model.AccessGroupId,
            IsPrivate = model.IsPrivate,
        })).GetValueOrDefault();

    public async Task UpdateAsync(ProjectViewModelIndex model)
    {
        // Loads the project, overwrites four fields and saves the whole entity through
        // UpdateAsync.
        var project = await _projects.GetByIdAsync(model.Id);
        project.Name = model.Name;
        project.Description = model.Description;
        project.AccessGroupId = model.AccessGroupId;
        project.IsPrivate = model.IsPrivate;
        await _projects.UpdateAsync(project);
    }

    public async Task UpdateVersionAsync(ProjectVersionViewModelEdit model, long projectId, string description)
    {
        var version = await _projects.GetVersionByIdAsync(model.Id);
        // A version of another project is reported as not found, the same as a missing one.
        if (version.ProjectId != projectId)
        {
            throw new ItemNotFoundException($"Project version {model.Id} not found");
        }

        // The description argument wins; the model's description is used only when that argument
        // is null.
        version.Description = description ?? model.Description;
        version.EntryPoint = model.EntryPoint;
        await _projects.UpdateVersionAsync(version);
    }

    public Task DeleteAsync(long projectId) => _projects.DeleteByIdAsync(projectId);
}
