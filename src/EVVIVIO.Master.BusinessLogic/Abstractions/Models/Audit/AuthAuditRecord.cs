using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;

/// <summary>
/// An audit entry of a sign-in attempt; UserName is null when the attempt is not tied to a known
/// user.
/// </summary>
public class AuthAuditRecord
{
    public AuthAuditRecord(LoggableAction action, Sections section, string? userName, string comment, string userIP)
    {
        Action = action;
        Section = section;
        UserName = userName;
        Comment = comment;
        UserIP = userIP;
    }

    public LoggableAction Action { get; }

    public Sections Section { get; }

    public string? UserName { get; }

    public string Comment { get; }

    public string UserIP { get; }
}
