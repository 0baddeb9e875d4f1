namespace EVVIVIO.Master.Common.Services.Abstractions;

public interface IUserUnblockService
{
    /// <summary>
    /// Ends the lockout of the user after failed sign-ins.
    /// </summary>
    Task UnlockUser(string email);
}
