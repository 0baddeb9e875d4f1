/*
 * Checks a master license string, which may be null, and returns a LicenseViewModel describing the
 * outcome.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;

public interface IMasterLicenseManager
{
    Task<LicenseViewModel> GetMasterLicenseValidationResultAsync(string? license);
}
