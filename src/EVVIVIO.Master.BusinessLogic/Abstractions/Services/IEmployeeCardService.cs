using EVVIVIO.Master.BusinessLogic.Abstractions.Models.EmployeeCards;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The employee cards kept with user accounts, one per user.
/// </summary>
public interface IEmployeeCardService
{
    Task<EmployeeCard?> FindEmployeeCardByAssociatedUserIdAsync(string userId);

    Task CreateEmptyEmployeeCardAsync(string userId);

    Task UpdateEmployeeCardAsync(string userId, EmployeeCardModelEdit model);

    Task DeleteEmployeeCardAsync(string userId);
}
