using EVVIVIO.Master.BusinessLogic.Abstractions.Models.CompetitiveLicenses;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Utilities.QLicenseCore;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;

/// <summary>
/// Robot licences that agents take and give back while they run.
/// </summary>
public interface ICompetitiveLicenseManager
{
    Task<IEnumerable<RobotLicense>> GetValidRobotLicensesAsync();

    /// <summary>
    /// Reads and checks a robot licence given as base64 text.
    /// </summary>
    LicenseInfo ValidateRobotLicense(string license);

    Task UnlockAllLicensesAsync(UnlockLicensesRequest request);
}
