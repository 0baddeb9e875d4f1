using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// One line of the audit: who did what to which object, when and from where.
/// </summary>
public class AuditLogLine : IEntity
{
    public long Id { get; set; }
    public string? User { get; set; }
    public DateTime ActionTime { get; set; }
    public LoggableAction Action { get; set; }
    public string? Section { get; set; }
    public string? ChangedObject { get; set; }
    public string? ChangedObjectName { get; set; }
    public string? UserIpAddress { get; set; }
    public string? Comment { get; set; }
    public string? ErrorMessage { get; set; }
    public string? OldValue { get; set; }
    public string? Parameter { get; set; }
    public string? AccessorType { get; set; }
    public string? FromStatus { get; set; }
    public string? ToStatus { get; set; }
}
