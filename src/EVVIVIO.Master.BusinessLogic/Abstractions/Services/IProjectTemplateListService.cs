using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IProjectTemplateListService
{
    Task<ListItemsResult<ProjectTemplateListItem>> ListAsync(ProjectTemplateListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<ProjectTemplateListItem> StreamAsync(ProjectTemplateListFilter? filters, ListSortingModel[] sorters);

    /// <param name="ignoreAccessRights">true to skip the access group check of the current user</param>
    Task<ProjectTemplateModelEdit> GetByIdAsync(long id, bool ignoreAccessRights = false);

    Task<long?> CreateAsync(ProjectTemplateModelNew model);

    /// <summary>
    /// Creates a template together with its first version.
    /// </summary>
    Task<long?> CreateAsync(ProjectTemplateVersionModel model);

    Task UpdateAsync(ProjectTemplateModelEdit model);

    Task DeleteByIdAsync(long id);

    Task<ListItemsResult<ProjectTemplateVersionListItem>> ListVersionsAsync(ProjectTemplateVersionListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    /// <param name="ignoreAccessRights">true to skip the access group check of the current user</param>
    Task<ProjectTemplateVersionModel> GetVersionByIdAsync(long id, bool ignoreAccessRights = false, CancellationToken cancellationToken = default);

    Task<ProjectTemplateVersionModel> UploadVersionAsync(ProjectTemplateVersionModel model);

    Task<ProjectTemplateVersionModel> UpdateVersionAsync(ProjectTemplateVersionModel model);

    Task<ProjectTemplateVersionModel> DeleteVersionByIdAsync(long id);

    Task SetActiveVersionAsync(long templateId, long versionId);
}
