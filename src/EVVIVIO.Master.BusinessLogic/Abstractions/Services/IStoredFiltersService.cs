using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Filter sets that users store for lists.
/// </summary>
public interface IStoredFiltersService
{
    /// <param name="supported">the filter fields the list supports</param>
    Task<List<StoredFilterSetModel>> List(string listName, FilterSettingsViewModel supported, IMasterUser user);

    Task<StoredFilterSetModel> GetById(long id, FilterSettingsViewModel supported);

    /// <summary>
    /// Stores the filter set and returns its id.
    /// </summary>
    Task<long> Update(StoredFilterSetModel filterSet, FilterSettingsViewModel supported, IMasterUser user);

    Task Delete(long id);

    Task ToggleFavoriteStatus(long id, bool isFavorite);
}
