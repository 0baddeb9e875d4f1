namespace EVVIVIO.Master.Common.Services.Abstractions;

public interface IUserLockoutService
{
    /// <summary>
    /// Locks the users inactive for longer than the security configuration allows.
    /// </summary>
    Task LockUsersAsync();
}
