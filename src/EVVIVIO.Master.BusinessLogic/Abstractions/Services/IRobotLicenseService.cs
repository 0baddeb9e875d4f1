using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RobotLicenses;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRobotLicenseService
{
    Task AddAsync(IEnumerable<RobotLicenseModel> robotLicenses);

    /// <summary>
    /// The first suffix, starting at <paramref name="suffix"/>, that gives a licence name of the
    /// series not yet stored.
    /// </summary>
    Task<int> GetUniqueLicenseNameAsync(string series, int suffix);

    Task<bool> CheckLicenseUidExistsAsync(string licenseUid);

    Task<RobotLicense?> GetByIdAsync(long id);

    Task UpdateAsync(RobotLicenseModel robotLicense);

    Task DeleteAsync(long id);

    /// <summary>
    /// Deletes the licences; the outcome of each, by licence id.
    /// </summary>
    Task<Dictionary<long, (bool Result, bool IsExceptiopnThrown, string Name, string Uid)>> BulkDeleteAsync(IEnumerable<int> ids);
}
