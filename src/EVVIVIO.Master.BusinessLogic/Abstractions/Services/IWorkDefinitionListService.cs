using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWorkDefinitionListService
{
    /// <param name="hasOverridenSorting">false to sort by the default order of the list</param>
    Task<ListItemsResult<WorkDefinitionListItem>> ListAsync(WorkDefinitionListFilter? filters, ListSortingModel[] sorters, int skip, int take, bool hasOverridenSorting = true);

    /// <param name="showDefault">true for the default view of the screen</param>
    Task<ListItemsResult<WorkDefinitionUiListItem>> UiListAsync(WorkDefinitionUiListFilter? filters, ListSortingModel[] sorters, int skip, int take, bool showDefault);

    IAsyncEnumerable<WorkDefinitionUiListItem> StreamAsync(WorkDefinitionUiListFilter? filters, ListSortingModel[] sorters, bool showDefault);

    /// <summary>
    /// Id and name of each work definition, of the access group when one is given.
    /// </summary>
    Task<List<IdTitlePair>> ListAllWorkDefinitionsAsync(long? accessGroupId = null);

    /// <summary>
    /// Id and name of each agent the work definition can run on.
    /// </summary>
    Task<List<IdTitlePair>> GetWorkDefinitionAgents(long id);

    Task<WorkDefinition?> GetByIdAsync(long id, bool includeOperationTypes = true);

    Task<WorkDefinition?> GetDefinitionByIdAsync(long id);

    Task<WorkDefinition?> GetByNameAsync(string name);

    Task<WorkDefinitionModel> GetModelByIdAsync(long id);

    Task<bool> CheckIfExistsAsync(long id);

    Task<long?> CreateAsync(WorkDefinitionModel model);

    Task<WorkDefinitionUpdateResult> UpdateAsync(WorkDefinitionModel model);

    Task<WorkDefinitionDeleteResult> DeleteByIdAsync(long id);
}
