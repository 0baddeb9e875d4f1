/*
 * Builds the user administration list from users and a map of user id to roles that the caller
 * supplies, then filters, sorts and pages it. GetById picks one entry from a user sequence the
 * caller supplies. It takes a nullable id and may return null.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The user administration list.
/// </summary>
public interface IAdminService
{
    Task<ListItemsResult<AdminListItem>> ListAsync(
        AdminListFilter? filter,
        List<MasterAppUser> users,
        Dictionary<string, IList<string>> rolesOfUsers,
        IEnumerable<ListSortingModel>? sorters,
        int skip,
        int take);

    AdminListItem? GetById(IEnumerable<MasterAppUser> users, string? id);
}
