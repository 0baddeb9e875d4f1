namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Outcome of a sign-in attempt.
/// </summary>
public enum AuthenticationState
{
    Authenticated,
    Failed,
    Lockout,
    ActiveCheckin,
}
