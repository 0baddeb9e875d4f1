// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid
// (the maker's public keys are not in the tree).

namespace EVVIVIO.Utilities.QLicenseCore;

/// <summary>
/// What a licence file says about itself, as read (not verified).
/// </summary>
public class LicenseEntity
{
    /// <summary>
    /// The licence's own id.
    /// </summary>
    public string ID { get; set; }

    /// <summary>
    /// The installation UID the licence is issued for.
    /// </summary>
    public string UID { get; set; }

    public LicenseTypes LicenseType { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime StopDate { get; set; }
}
