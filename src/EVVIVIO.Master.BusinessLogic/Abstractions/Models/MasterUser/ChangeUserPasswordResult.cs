/*
 * Closed set of outcomes of a password change, as sealed nested records: success, missing user,
 * failure, and refusal. The last two carry the Identity result with its errors.
 */
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;

/// <summary>
/// Outcome of setting a user's password.
/// </summary>
public abstract record ChangeUserPasswordResult
{
    public sealed record PasswordChanged : ChangeUserPasswordResult;

    public sealed record UserNotFound : ChangeUserPasswordResult;

    public sealed record OperationFailed(IdentityResult Result) : ChangeUserPasswordResult;

    public sealed record OperationForbidden(IdentityResult Result) : ChangeUserPasswordResult;
}
