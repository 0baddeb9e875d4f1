/*
 * Declares the operations behind the RPA parameter list: paged or streamed listing with filters
 * and sorters, reading, creating, updating and deleting a parameter by id, and finding the work
 * definitions and workflows that use it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRpaParameterListService
{
    Task<ListItemsResult<RpaParameterListItem>> ListAsync(RpaParameterListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    /// <summary>
    /// Takes the same filters and sorters as ListAsync but no skip or take, so no page is asked for
    /// and items come one at a time.
    /// </summary>
    IAsyncEnumerable<RpaParameterListItem> StreamAsync(RpaParameterListFilter? filters, ListSortingModel[] sorters);

    Task<RpaParameterModelEdit> GetByIdAsync(long id);

    Task<long> CreateAsync(RpaParameterModelCreate model);

    Task UpdateAsync(RpaParameterModelEdit model);

    Task DeleteAsync(long id);

    /// <summary>
    /// Work definitions that use the parameter.
    /// </summary>
    Task<List<DependentWork>> ListDependentWorksAsync(long id);

    /// <summary>
    /// Workflows that use the parameter, by workflow id and name.
    /// </summary>
    Task<Dictionary<long, string>> ListDependentProcessesAsync(long id);
}
