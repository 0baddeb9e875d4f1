/*
 * Writes Identity roles through RoleManager, always acting on the stored role found by id rather
 * than on the object passed in. A role id that does not exist yields a failed IdentityResult with
 * code RoleNotFound instead of an exception, and the claim methods behave the same way.
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Changes Identity roles and their permission claims.
/// </summary>
public class RoleWriteService : IRoleWriteService
{
    private readonly RoleManager<MasterAppRole> _roleManager;

    public RoleWriteService(RoleManager<MasterAppRole> roleManager)
    {
        _roleManager = roleManager;
    }

    public Task<IdentityResult> CreateAsync(MasterAppRole role) => _roleManager.CreateAsync(role);

    /// <summary>
    /// Stores the name of the given (detached) role on the stored one.
    /// </summary>
    public Task<IdentityResult> UpdateAsync(MasterAppRole role) => WithRoleAsync(role.Id, stored =>
    {
        // Other changed values on the passed role are ignored; RoleManager then saves the stored
        // entity.
        stored.Name = role.Name;
        return _roleManager.UpdateAsync(stored);
    });

    /// <summary>
    /// Deletes the stored instance found by id, not the passed one.
    /// </summary>
    public Task<IdentityResult> DeleteAsync(MasterAppRole role) => WithRoleAsync(role.Id, _roleManager.DeleteAsync);

    public Task<IdentityResult> AddClaimAsync(string roleId, Claim claim) =>
        WithRoleAsync(roleId, stored => _roleManager.AddClaimAsync(stored, claim));

    public Task<IdentityResult> RemoveClaimAsync(string roleId, Claim claim) =>
        WithRoleAsync(roleId, stored => _roleManager.RemoveClaimAsync(stored, claim));

    /// <summary>
    /// Every write goes through here, so each one starts from a fresh lookup of the role.
    /// </summary>
    private async Task<IdentityResult> WithRoleAsync(string roleId, Func<MasterAppRole, Task<IdentityResult>> action)
    {
        var role = await _roleManager.FindByIdAsync(roleId);
        return role == null
            ? IdentityResult.Failed(new IdentityError { Code = "RoleNotFound", Description = $"Role {roleId} does not exist." })
            : await action(role);
    }
}
