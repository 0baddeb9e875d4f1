using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RobotLicense : IRestrictedEntity
{
    public long Id { get; set; }
    public string? Name { get; set; }
    public string LicenseUid { get; set; } = null!;
    public DateTime ExpirationDateStart { get; set; }
    public DateTime ExpirationDateEnd { get; set; }
    public long? AccessGroupId { get; set; }
    public LicenseTypes LicenseType { get; set; }
    /// <summary>
    /// The licence text (base64) as uploaded.
    /// </summary>
    public string? License { get; set; }
    public ICollection<LicenseUtilization> Utilizations { get; set; } = new List<LicenseUtilization>();

    /// <summary>
    /// The name, or the UID when no name is set.
    /// </summary>
    public string DisplayName => !string.IsNullOrEmpty(Name) ? Name : LicenseUid;
}
