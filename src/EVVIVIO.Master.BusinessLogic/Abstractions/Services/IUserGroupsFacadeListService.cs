using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// User groups with their members.
/// </summary>
public interface IUserGroupsFacadeListService
{
    /// <param name="timeZoneOffset">client time zone offset in hours, for the dates of the rows</param>
    Task<ListItemsResult<UserGroupFacadesListItem>> ListAsync(UserGroupsFacadeListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset, int skip, int take, CancellationToken cancellationToken = default);

    IAsyncEnumerable<UserGroupFacadesListItem> StreamAsync(UserGroupsFacadeListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset);

    Task<UserGroup?> GetByIdAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the members of the user group.
    /// </summary>
    Task UpdateUserGroupParticipants(long userGroupId, List<Guid> userIds, CancellationToken cancellationToken = default);
}
