using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RobotLicenses;

/// <summary>
/// A robot licence as it is added and changed: the data read from the licence file, the licence
/// text itself, and the name and access group given to it.
/// </summary>
public class RobotLicenseModel
{
    public RobotLicenseModel()
    {
    }

    /// <summary>
    /// A licence read from its file; <paramref name="license"/> is the licence text (base64).
    /// </summary>
    public RobotLicenseModel(LicenseInfo licenseInfo, string license)
    {
        LicenseUid = licenseInfo.Entity.ID;
        LicenseType = licenseInfo.Entity.LicenseType;
        ExpirationDateStart = licenseInfo.Entity.StartDate;
        ExpirationDateEnd = licenseInfo.Entity.StopDate;
        License = license;
    }

    public long Id { get; set; }

    public string? Name { get; set; }

    public string LicenseUid { get; set; } = null!;

    public LicenseTypes LicenseType { get; set; }

    public DateTime ExpirationDateStart { get; set; }

    public DateTime ExpirationDateEnd { get; set; }

    /// <summary>
    /// The licence text (base64) as uploaded.
    /// </summary>
    public string License { get; set; } = null!;

    public long? AccessGroupId { get; set; }

    /// <summary>
    /// The name, or the UID when no name is set.
    /// </summary>
    public string LicenseName => !string.IsNullOrEmpty(Name) ? Name : LicenseUid;

    /// <summary>
    /// Sets the name and the access group chosen for the licence.
    /// </summary>
    public void Update(string? name, long? accessGroupId)
    {
        Name = name;
        AccessGroupId = accessGroupId;
    }
}
