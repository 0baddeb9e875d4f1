// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid
// (the maker's public keys are not in the tree).

namespace EVVIVIO.Utilities.QLicenseCore;

/// <summary>
/// Result of parsing a licence. A struct, so default(LicenseInfo) has Status NotFound and no Entity.
/// </summary>
public struct LicenseInfo
{
    public LicenseStatus Status { get; set; }

    /// <summary>
    /// Why the licence is not valid; callers use it as a localization key.
    /// </summary>
    public string ValidationMsg { get; set; }

    /// <summary>
    /// The data read from the licence, or null when nothing could be read.
    /// </summary>
    public LicenseEntity Entity { get; set; }
}
