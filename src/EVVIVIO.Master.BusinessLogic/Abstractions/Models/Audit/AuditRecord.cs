using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;

/// <summary>
/// One audit log entry: who did what in which section, to which object, from which address, with
/// optional status change details. Fields not given are empty.
/// </summary>
public class AuditRecord
{
    public AuditRecord(
        string userName,
        LoggableAction action,
        string section,
        string comment = "",
        string userIP = "",
        string objectId = "",
        string objectName = "",
        string objectShortName = "",
        string objectNumber = "",
        string fromStatus = "",
        string toStatus = "",
        string fromStatusId = "",
        string toStatusId = "",
        string AccessorType = "")
    {
        UserName = userName;
        Action = action;
        Section = section;
        Comment = comment;
        UserIP = userIP;
        ObjectId = objectId;
        ObjectName = objectName;
        ObjectShortName = objectShortName;
        ObjectNumber = objectNumber;
        FromStatus = fromStatus;
        ToStatus = toStatus;
        FromStatusId = fromStatusId;
        ToStatusId = toStatusId;
        this.AccessorType = AccessorType;
    }

    public string UserName { get; }

    public LoggableAction Action { get; }

    public string Section { get; }

    public string Comment { get; }

    public string UserIP { get; }

    public string ObjectId { get; }

    public string ObjectName { get; }

    public string ObjectShortName { get; }

    public string ObjectNumber { get; }

    public string FromStatus { get; }

    public string ToStatus { get; }

    public string FromStatusId { get; }

    public string ToStatusId { get; }

    /// <summary>
    /// Who accessed (the hubs pass the caller's address here).
    /// </summary>
    public string AccessorType { get; }
}
