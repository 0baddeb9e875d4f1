namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Which users are signed in.
/// </summary>
public interface ISignInStateService
{
    /// <summary>
    /// Marks the user signed in; the sign-in page calls it.
    /// </summary>
    Task RegisterLogin(string userId);

    Task RegisterLogout(string? userId);

    /// <summary>
    /// Ids of the users signed in now.
    /// </summary>
    Task<List<string>> GetAllLoginUsers();
}
