/*
 * Records and lists history entries about user accounts. AddHistory stores a comment and the
 * enabled flag for a user, DeleteHistory removes entries by user id, and the listing comes either
 * as a skip/take page or as an async stream. Both listing calls take an optional user id.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The history of status changes of user accounts.
/// </summary>
public interface IAdminHistoryListService
{
    Task AddHistory(MasterAppUser user, string comment, bool isEnabled);

    Task DeleteHistory(string userId);

    Task<ListItemsResult<AdminHistoryListItem>> ListAsync(AdminHistoryListFilter? filters, ListSortingModel[] sorters, int skip, int take, string? userId);

    IAsyncEnumerable<AdminHistoryListItem> StreamAsync(AdminHistoryListFilter? filters, ListSortingModel[] sorters, string? userId);
}
