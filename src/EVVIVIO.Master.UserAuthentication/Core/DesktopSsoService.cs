namespace EVVIVIO.Master.UserAuthentication.Core;

/// <summary>
/// The desktop client receives its sign-in code on a loopback address it listens on
/// (http://127.0.0.1:port/..., as native applications do): only such addresses are hand-overs.
/// </summary>
public sealed class DesktopSsoService : IDesktopSsoService
{
    public bool IsDesktopSsoRedirect(string? returnUrl)
        => Uri.TryCreate(returnUrl, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttp
            && uri.IsLoopback;
}
