using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserGroupsService
{
    /// <param name="timeZoneOffset">client time zone offset in hours, for the dates of the rows</param>
    Task<ListItemsResult<UserGroupListItem>> ListAsync(UserGroupsListFilter? filters, ListSortingModel[] sorters, int timeZoneOffset, int skip, int take);

    Task<UserGroupListItem?> GetListItemByIdAsync(long id);

    Task<UserGroup?> GetByIdAsync(long id);

    /// <summary>
    /// Names of the user groups by id.
    /// </summary>
    /// <param name="activeDirectoryOnly">true for only the groups synchronized from Active Directory</param>
    Task<Dictionary<long, string>> GetAllAsync(bool activeDirectoryOnly);

    Task<UserGroup> CreateAsync(UserGroup userGroup);

    Task UpdateAsync(UserGroup userGroup);

    Task DeleteAsync(long id);
}
