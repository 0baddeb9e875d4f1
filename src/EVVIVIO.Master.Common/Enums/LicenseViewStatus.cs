namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Whether a robot licence is valid, as the licence list filters it.
/// </summary>
public enum LicenseViewStatus
{
    Valid,
    NotValid,
}
