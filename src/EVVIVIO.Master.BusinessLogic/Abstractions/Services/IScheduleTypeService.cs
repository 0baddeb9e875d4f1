using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Schedule definitions (schedule types).
/// </summary>
public interface IScheduleTypeService
{
    /// <param name="culture">name of the UI culture the rows are described in</param>
    Task<ListItemsResult<ScheduleDefinitionListItem>> ListAsync(ScheduleDefinitionListFilter? filters, ListSortingModel[] sorters, int skip, int take, string culture);

    Task<ScheduleDefinitionModelEdit> GetByIdAsync(long id);

    Task<ScheduleDefinitionModel?> FindByNameAsync(string name);

    /// <summary>
    /// Id and name of each schedule definition of the mode.
    /// </summary>
    Task<List<IdTitlePair>> FindByModeAsync(ScheduleTypeMode mode);

    Task<bool> CheckIfExistsAsync(long id);

    Task<long> AddAsync(ScheduleDefinitionModelCreate model);

    Task UpdateAsync(ScheduleDefinitionModelEdit model);

    Task DeleteAsync(long id);
}
