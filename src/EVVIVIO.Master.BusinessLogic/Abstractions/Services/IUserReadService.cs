using System.Security.Claims;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserReadService
{
    Task<MasterAppUser?> FindByIdAsync(string? userId);

    Task<MasterAppUser?> FindByNameAsync(string? userName);

    /// <summary>
    /// The user the principal stands for.
    /// </summary>
    Task<MasterAppUser?> GetUserAsync(ClaimsPrincipal principal);

    Task<List<MasterAppUser>> GetAllAsync();

    Task<List<MasterAppUser>> GetUsersInRoleAsync(string roleName);

    /// <summary>
    /// Names of the roles of the user.
    /// </summary>
    Task<List<string>> GetRolesAsync(string userId);

    Task<int> GetAccessFailedCountAsync(string userId);
}
