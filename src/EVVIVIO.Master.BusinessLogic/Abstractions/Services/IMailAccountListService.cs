/*
 * Manages mail account settings and lists them as a page or a stream. One account can be marked as
 * the default, and GetDefaultAsync may return null. Before deleting, a caller can ask which
 * workflows depend on the account.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IMailAccountListService
{
    Task<ListItemsResult<MailAccountListItem>> ListAsync(MailAccountListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<MailAccountListItem> StreamAsync(MailAccountListFilter? filters, ListSortingModel[] sorters);

    Task<MailAccountSettings?> GetByIdAsync(long id);

    /// <summary>
    /// Returns a non-nullable result, unlike GetByIdAsync.
    /// </summary>
    Task<MailAccountSettings> GetByIdOrThrowAsync(long id);

    Task<MailAccountSettings?> GetDefaultAsync();

    Task<long> CreateAsync(MailAccountSettings mailAccount);

    Task UpdateAsync(MailAccountSettings mailAccount);

    /// <summary>
    /// Workflows that use the mail account, by workflow id and name.
    /// </summary>
    Task<Dictionary<long, string>> ListDependentProcessesAsync(long id);

    Task DeleteAsync(long id);

    /// <summary>
    /// Marks the account with this id as the default one.
    /// </summary>
    Task SetDefaultAsync(long id);
}
