/*
 * Manages the single master license: read it (possibly null), create it from a model, or delete it
 * without an id.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterLicenses;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IMasterLicenseListService
{
    Task<MasterLicenseModel?> GetLicenseAsync();

    Task CreateAsync(MasterLicenseModel model);

    Task DeleteAsync();
}
