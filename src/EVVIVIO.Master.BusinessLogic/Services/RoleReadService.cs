using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads Identity roles. A singleton: each call takes the role manager of its own scope.
/// </summary>
public class RoleReadService : IRoleReadService
{
    /// <summary>
    /// The type of the role claims that hold the role's permissions, one PermissionEnum name each.
    /// </summary>
    public const string PermissionClaimType = "RolePermission";

    private readonly IServiceScopeFactory _scopeFactory;

    public RoleReadService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public Task<MasterAppRole?> FindByIdAsync(string? roleId) =>
        roleId == null ? Task.FromResult<MasterAppRole?>(null) : RunAsync(roles => roles.FindByIdAsync(roleId));

    public Task<MasterAppRole?> FindByNameAsync(string roleName) => RunAsync(roles => roles.FindByNameAsync(roleName));

    public Task<List<MasterAppRole>> GetAllAsync() => RunAsync(roles => roles.Roles.AsNoTracking().ToListAsync());

    public Task<IList<Claim>> GetClaimsAsync(string roleId) => RunAsync(async roles =>
    {
        var role = await roles.FindByIdAsync(roleId);
        return role == null ? [] : await roles.GetClaimsAsync(role);
    });

    private async Task<T> RunAsync<T>(Func<RoleManager<MasterAppRole>, Task<T>> action)
    {
        using var scope = _scopeFactory.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<RoleManager<MasterAppRole>>());
    }
}
