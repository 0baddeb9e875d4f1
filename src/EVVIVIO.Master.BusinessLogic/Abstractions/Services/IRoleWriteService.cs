/*
 * Changes roles and their claims, each call returning an ASP.NET Core Identity IdentityResult.
 * Claims are added and removed by role id rather than by role object.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRoleWriteService
{
    Task<IdentityResult> CreateAsync(MasterAppRole role);

    Task<IdentityResult> UpdateAsync(MasterAppRole role);

    Task<IdentityResult> DeleteAsync(MasterAppRole role);

    Task<IdentityResult> AddClaimAsync(string roleId, Claim claim);

    Task<IdentityResult> RemoveClaimAsync(string roleId, Claim claim);
}
