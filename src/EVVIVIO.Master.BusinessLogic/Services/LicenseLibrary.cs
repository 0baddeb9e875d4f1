using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Calls of the licence library shared by the licence managers.
/// </summary>
internal static class LicenseLibrary
{
    /// <summary>
    /// The maker's public keys (master and robot) are a resource the tree does not hold, so the
    /// signature check gets no key and no licence can pass it.
    /// </summary>
    private static readonly byte[] PublicKey = [];

    /// <summary>
    /// The installation UID a licence is issued for has no store in this program; the library
    /// gets none.
    /// </summary>
    private const string InstallationUid = "";

    /// <summary>
    /// Reads a base64 licence as <paramref name="licenseType"/>; no text gives the default result
    /// (status NotFound).
    /// </summary>
    public static LicenseInfo Parse(Type licenseType, string? license) =>
        string.IsNullOrEmpty(license)
            ? default
            : LicenseHandler.ParseLicenseFromBASE64String(licenseType, license, PublicKey, InstallationUid);

    public static bool IsUsable(LicenseInfo info) => info.Status is LicenseStatus.Valid or LicenseStatus.AboutToExpire;
}
