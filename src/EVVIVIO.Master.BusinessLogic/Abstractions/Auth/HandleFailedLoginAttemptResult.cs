namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

/// <summary>
/// Outcome of recording a failed sign-in: whether the user got locked out, and the comment written.
/// </summary>
public sealed record HandleFailedLoginAttemptResult(bool IsLockedOut, string LockoutComment);
