namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;

/// <summary>
/// Outcome of locking or unlocking a user.
/// </summary>
public abstract record UserLockoutResult
{
    public sealed record OperationSucceeded : UserLockoutResult;

    public sealed record OperationFailed : UserLockoutResult;

    public sealed record UserNotFound : UserLockoutResult;
}
