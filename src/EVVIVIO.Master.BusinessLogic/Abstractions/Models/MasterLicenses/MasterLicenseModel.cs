/*
 * Holds the LicFile text, an empty string by default.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;

public class MasterLicenseModel
{
    public string LicFile { get; set; } = string.Empty;
}
