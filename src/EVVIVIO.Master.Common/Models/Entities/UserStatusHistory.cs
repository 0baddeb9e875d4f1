namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// A change of the status (active or blocked) of a user account, with its reason.
/// </summary>
public class UserStatusHistory
{
    public long Id { get; set; }
    public string UserId { get; set; } = null!;
    public string UserName { get; set; } = null!;
    public DateTime ActionTime { get; set; }
    public bool IsEnabled { get; set; }
    public string Comment { get; set; } = null!;
}
