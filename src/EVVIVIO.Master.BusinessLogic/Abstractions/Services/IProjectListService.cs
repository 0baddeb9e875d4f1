using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IProjectListService
{
    Task<ListItemsResult<ProjectListItem>> ListAsync(ProjectListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    /// <param name="ignoreAccessRights">true to skip the access group check of the current user</param>
    Task<ProjectModelEdit> GetByIdAsync(long id, bool ignoreAccessRights = false);

    Task<long?> CreateAsync(ProjectModelNew model);

    Task UpdateAsync(ProjectModelEdit model);

    Task DeleteByIdAsync(long id);

    Task<ListItemsResult<ProjectVersionListItem>> ListVersionsAsync(ProjectVersionListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    /// <param name="ignoreAccessRights">true to skip the access group check of the current user</param>
    Task<ProjectVersionModel> GetVersionByIdAsync(long id, bool ignoreAccessRights = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// A new version of the project, not stored, with the fields proposed for the form.
    /// </summary>
    Task<ProjectVersionModelNew> CreateVersionAsync(long projectId);

    Task<ProjectVersionModel> UploadVersionAsync(ProjectVersionModel model);

    Task<ProjectVersionModel> UpdateVersionAsync(ProjectVersionModel model);

    Task<ProjectVersionModel> DeleteVersionByIdAsync(long id);

    Task<ProjectVersionModel> SetActiveVersionAsync(long projectId, long versionId);
}
