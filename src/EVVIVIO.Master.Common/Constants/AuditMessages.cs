/*
 * Builds sign-in audit texts from the user name and, for lockouts, the attempt limit. A null name
 * or login is interpolated as empty, giving ''.
 */
namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Comments written to the audit and user history for sign-in events.
/// </summary>
public static class AuditMessages
{
    public static string InvalidLoginTemplate(string? userName) => $"Invalid login attempt for user '{userName}'";

    public static string TokenRequestedTemplate(string? userName) => $"Token requested by user '{userName}'";

    public static string UserLockedOutTemplate(string? userName, int maxAttempts) =>
        $"User '{userName}' locked out after {maxAttempts} failed login attempts";

    /// <summary>
    /// The same as the lockout text above, also naming the directory login.
    /// </summary>
    public static string UserLockedOutAdTemplate(string? userName, string? login, int maxAttempts) =>
        $"User '{userName}' (directory login '{login}') locked out after {maxAttempts} failed login attempts";
}
