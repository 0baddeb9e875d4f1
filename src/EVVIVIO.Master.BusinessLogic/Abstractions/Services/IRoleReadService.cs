/*
 * Reads roles by id or name, with null when no role is found, lists all roles, and returns one
 * role's claims.
 */
using System.Security.Claims;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRoleReadService
{
    Task<MasterAppRole?> FindByIdAsync(string? roleId);

    Task<MasterAppRole?> FindByNameAsync(string roleName);

    Task<List<MasterAppRole>> GetAllAsync();

    Task<IList<Claim>> GetClaimsAsync(string roleId);
}
