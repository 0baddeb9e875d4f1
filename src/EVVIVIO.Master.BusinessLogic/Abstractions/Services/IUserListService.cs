/*
 * Lists, creates, updates and deletes master users by Guid, and manages how they sign in. That
 * covers locking and unlocking with an optional comment, setting a new password, and attaching or
 * detaching Active Directory, Kerberos and OpenID authentication. Results come back as operation
 * result objects rather than bare values.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterAuth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserListService
{
    Task<ListItemsResult<UserListItem>> ListAsync(UserListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    Task<UserListItem?> GetByIdAsync(Guid userId);

    /// <summary>
    /// Both lock and unlock take an optional comment and return a UserLockoutResult.
    /// </summary>
    Task<UserLockoutResult> LockUser(Guid userId, string? comment);

    Task<UserLockoutResult> UnlockUser(Guid userId, string? comment);

    /// <summary>
    /// The passwordChangeRequired flag is passed together with the new password in the same call.
    /// </summary>
    Task<ChangeUserPasswordResult> UpdateUserPassword(Guid userId, string newPassword, bool passwordChangeRequired);

    Task<MasterUserOperationResult> CreateMasterUser(MasterUserModel model);

    Task<MasterUserOperationResult> FullUpdateUser(Guid userId, MasterUserUpdateModel model);

    Task<MasterUserOperationResult> DeleteMasterUser(Guid userId);

    /// <summary>
    /// Each kind of authentication has an add call that takes a MasterAuthModel and a remove call
    /// that takes only the user id.
    /// </summary>
    Task<MasterUserOperationResult> AddActiveDirectoryAuth(Guid userId, MasterAuthModel authInfo);

    Task<MasterUserOperationResult> AddKerberosAuth(Guid userId, MasterAuthModel authInfo);

    Task<MasterUserOperationResult> AddOpenIdAuth(Guid userId, MasterAuthModel authInfo);

    Task<MasterUserOperationResult> RemoveActiveDirectoryAuth(Guid userId);

    Task<MasterUserOperationResult> RemoveKerberosAuth(Guid userId);

    Task<MasterUserOperationResult> RemoveOpenIdAuth(Guid userId);
}
