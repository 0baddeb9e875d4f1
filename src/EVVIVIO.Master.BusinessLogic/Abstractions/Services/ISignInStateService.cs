namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Which users are signed in.
/// </summary>
public interface ISignInStateService
{
    Task RegisterLogout(string? userId);

    /// <summary>
    /// Ids of the users signed in now.
    /// </summary>
    Task<List<string>> GetAllLoginUsers();
}
