/*
 * Details of an agent beyond the Agent record: description, optional login credentials,
 * notification email and statuses, and screen size. It has an Id but does not implement IEntity.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DetailedAgent
{
    public long Id { get; set; }
    public Agent Agent { get; set; } = null!;
    public string? Description { get; set; }
    public bool WithCredential { get; set; }
    public string? Login { get; set; }
    public string? Password { get; set; }
    public string? NotificationEmail { get; set; }
    /// <summary>
    /// Nullable, so an agent may have no notification statuses chosen.
    /// </summary>
    public NotificationStatus? NotificationStatuses { get; set; }
    public int? ScreenWidth { get; set; }
    public int? ScreenHeight { get; set; }
}
