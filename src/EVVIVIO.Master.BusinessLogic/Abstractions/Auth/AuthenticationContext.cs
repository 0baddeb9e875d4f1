namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

/// <summary>
/// What a sign-in attempt brings: the entered name and secret and where the request came from.
/// </summary>
public sealed record AuthenticationContext(
    string UserName,
    string AuthenticationSecret,
    bool RememberMe,
    string? IpAddress,
    string? UserAgent)
{
    /// <summary>
    /// The login name as entered.
    /// </summary>
    public string Login => UserName;
}
