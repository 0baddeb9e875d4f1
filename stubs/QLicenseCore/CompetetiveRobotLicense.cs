// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid
// (the maker's public keys are not in the tree).

namespace EVVIVIO.Utilities.QLicenseCore;

/// <summary>
/// A robot licence shared between agents; passed as the licence type to
/// <see cref="LicenseHandler.ParseLicenseFromBASE64String"/>.
/// </summary>
public class CompetetiveRobotLicense : LicenseEntity
{
}
