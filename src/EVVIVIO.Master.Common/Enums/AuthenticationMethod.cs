namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Sign-in methods besides the local password.
/// </summary>
public enum AuthenticationMethod
{
    RemoteAuth,
    EnhancedAuth,
}
