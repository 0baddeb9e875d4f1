using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.Common.Services.Abstractions;

public interface IUsersService
{
    Task<MasterAppUser?> GetUserAsync(string? userId);

    /// <summary>
    /// The user by id; null when there is none.
    /// </summary>
    MasterAppUser? GetUser(string? userId);

    Task DeleteAsync(MasterAppUser user);

    /// <summary>
    /// The user name of every user, by user id.
    /// </summary>
    Task<Dictionary<string, string>> GetUserNamesByIdsDictionary();

    Task<int> GetUsersCountAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Ids of the user groups of the user.
    /// </summary>
    Task<List<long>> GetUserGroupsAsync(MasterAppUser user);

    Task UpdateUserGroupsAsync(MasterAppUser user, List<long> userGroupIds);

    /// <summary>
    /// Names of the user groups of every user, by user id.
    /// </summary>
    Task<Dictionary<string, IList<string>>> GetAllUsersGroupsAsync();

    /// <summary>
    /// The access groups the current user may choose (used by the projects screen).
    /// </summary>
    List<SelectListItem> SelectColumnsAuthorizedForUser(long? selectedAccessGroupId);

    /// <summary>
    /// The access group ids the current user may filter by (used by the projects screen).
    /// </summary>
    List<T> SelectColumnsAuthorizedForUser<T>();

    /// <summary>
    /// The actions of the controller the current user may run (used by the projects screen).
    /// </summary>
    List<string> SelectActionsForController(Controller controller);
}
