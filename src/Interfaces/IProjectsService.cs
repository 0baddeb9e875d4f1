using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels;

namespace Master.Interfaces;

/// <summary>
/// The projects screen: the list, a project with its versions, and their changes.
/// </summary>
public interface IProjectsService : IIndexPageService<ProjectViewModelTable, ProjectViewModelFilter>
{
    /// <summary>
    /// Null when the project does not exist or the current user may not see it.
    /// </summary>
    Task<ProjectViewModelIndex> GetByIdForViewEditProcess(long id);

    /// <summary>
    /// The version of the project with that id; null when the project has none.
    /// </summary>
    RpaProjectVersion GetDefaultProjectVersion(long projectId, long projectVersionId);

    IMasterUser GetCurrentUser();

    bool TestAccessRightUserForGroup(long accessGroupId, IMasterUser user);

    /// <summary>
    /// Null when the project does not exist; else whether the user may edit it.
    /// </summary>
    bool? IsAuthorizedForEdit(IMasterUser user, long projectId);

    /// <summary>
    /// A version with its project, null when the current user may not see it.
    /// </summary>
    Task<RpaProjectVersion> SelectByIdProject(long projectVersionId);

    bool DeleteProjectVersion(long projectVersionId);

    Task<long> AddAsync(ProjectViewModelIndex model);

    Task UpdateAsync(ProjectViewModelIndex model);

    Task UpdateVersionAsync(ProjectVersionViewModelEdit model, long projectId, string description);

    Task DeleteAsync(long projectId);
}
