// Stand-in for the licence library QLicenseCore: it reads licences but never finds one valid
// (the maker's public keys are not in the tree), so no parse result is Valid or AboutToExpire.

namespace EVVIVIO.Utilities.QLicenseCore;

/// <summary>
/// Outcome of checking a licence. NotFound is the default, the status of a default LicenseInfo.
/// </summary>
public enum LicenseStatus
{
    NotFound,
    Valid,
    AboutToExpire,
    Invalid
}
