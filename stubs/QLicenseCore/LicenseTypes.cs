// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid
// (the maker's public keys are not in the tree).

namespace EVVIVIO.Utilities.QLicenseCore;

/// <summary>
/// Kind of licence. NotFound is the default, for no licence or a type that cannot be read.
/// </summary>
public enum LicenseTypes
{
    NotFound,
    StudioXRuntimeLicense,
    StudioXWithRuntimeLicense,
    StudioDefault
}
