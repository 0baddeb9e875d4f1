/*
 * Lists, reads, creates, updates, deletes and switches schedulers on or off. Creation takes a
 * create model and returns the new id. Reads and status changes return the edit model.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface ISchedulerListService
{
    /// <summary>
    /// When only a filter is passed, skip 0 and take int.MaxValue return every matching scheduler
    /// in one page.
    /// </summary>
    Task<ListItemsResult<SchedulerListItem>> ListAsync(SchedulerListFilter? filters, ListSortingModel[]? sorters = null, int skip = 0, int take = int.MaxValue);

    Task<SchedulerModelEdit> GetByIdAsync(long id);

    Task<long> CreateAsync(SchedulerModelCreate model);

    Task UpdateAsync(SchedulerModelEdit model);

    /// <summary>
    /// Turns the scheduler on or off and returns it.
    /// </summary>
    Task<SchedulerModelEdit> UpdateSchedulerStatusAsync(long id, bool isActive);

    Task DeleteAsync(long id);
}
