using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;

/// <summary>
/// Result of validating the master licence.
/// </summary>
public class LicenseViewModel
{
    public LicenseStatus Status { get; set; }

    /// <summary>
    /// Item1 is the localization key of the message.
    /// </summary>
    public (string, string) Message { get; set; }
}
