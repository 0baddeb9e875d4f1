namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// Single sign-on hand-over to the desktop client.
/// </summary>
public interface IDesktopSsoService
{
    /// <summary>
    /// Whether the return address is one that hands the sign-in over to the desktop client.
    /// </summary>
    bool IsDesktopSsoRedirect(string? returnUrl);
}
