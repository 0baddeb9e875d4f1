/*
 * Manages access groups and their links. A group can be looked up by id in a plain form, with its
 * user groups, or as a details model; each lookup may return null. CreateAsync returns the saved
 * entity, and deletion reports its outcome as an AccessGroupDeleteResult. A user group joins an
 * access group together with a role id, so adding and editing that link both need the role, while
 * removal needs only the two ids.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IAccessGroupsService
{
    /// <summary>
    /// Every access group as id to name.
    /// </summary>
    Task<Dictionary<long, string>> ListAsync();

    Task<ListItemsResult<AccessGroupListItem>> ListAllAsync(
        AccessGroupListFilter? filter,
        IEnumerable<ListSortingModel>? sorters,
        int timeZoneOffset,
        int skip,
        int take);

    Task<AccessGroup?> FindAsync(long id);

    Task<AccessGroup?> FindWithUserGroupsAsync(long id);

    Task<GroupDetailsModel?> GetGroupDetailsAsync(long id);

    Task<bool> CheckIfExistsAsync(long id);

    Task<AccessGroup> CreateAsync(AccessGroup accessGroup);

    Task UpdateAsync(AccessGroup accessGroup);

    Task<AccessGroupDeleteResult> DeleteAsync(long id);

    Task AddAccessGroupUserGroupAsync(long accessGroupId, long userGroupId, Guid roleId);

    Task EditUserGroupAsync(long accessGroupId, long userGroupId, Guid roleId);

    Task DeleteUserGroupAsync(long accessGroupId, long userGroupId);

    /// <summary>
    /// Receives the whole list of agent group ids for the access group in a single call.
    /// </summary>
    Task EditAgentGroupsAsync(long accessGroupId, List<long> agentGroupIds);
}
