/*
 * Runs PermissionRequirementHandler against stubbed user and role services and reports whether the
 * requirement succeeded. The user stub knows two names: one in the Developer role, whose role
 * claims grant AgentsRead, and one in the Admin role, which has no claims. Any other name is
 * unknown. The single test shows four cases: a permission granted by a role claim passes, a
 * missing claim is refused, the Admin role passes without claims, and an unknown user is refused.
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;

namespace Master.Tests.Api;

public class PermissionRequirementTests
{
    // alice is a Developer whose role grants AgentsRead; root is an Admin with no permission claims.
    private static readonly MasterAppRole Developer = new() { Id = "r1", Name = "Developer" };
    private static readonly MasterAppRole Admin = new() { Id = "r2", Name = "Admin" };

    /// <summary>
    /// Users are found only by the principal's Name claim. FindByIdAsync always returns null, so a
    /// handler that looked users up by id would find nobody.
    /// </summary>
    private static async Task<bool> Allowed(string permission, string userName)
    {
        var users = Fake<IUserReadService>.With(new()
        {
            ["FindByIdAsync"] = _ => Task.FromResult<MasterAppUser>(null),
            ["FindByNameAsync"] = a => Task.FromResult((string)a[0] is "alice" or "root" ? new MasterAppUser { Id = (string)a[0], UserName = (string)a[0] } : null),
            ["GetRolesAsync"] = a => Task.FromResult(new List<string> { (string)a[0] == "root" ? "Admin" : "Developer" }),
        });
        // Only role id r1 carries a claim, of type RolePermission. A pass for the Admin user
        // therefore has to come from the role itself.
        var roles = Fake<IRoleReadService>.With(new()
        {
            ["GetAllAsync"] = _ => Task.FromResult(new List<MasterAppRole> { Developer, Admin }),
            ["GetClaimsAsync"] = a => Task.FromResult<IList<Claim>>((string)a[0] == "r1" ? [new Claim("RolePermission", "AgentsRead")] : []),
        });
        var requirement = new PermissionRequirement(permission);
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, userName)], "test"));
        var context = new AuthorizationHandlerContext([requirement], user, null);
        await new PermissionRequirementHandler(users, roles).HandleAsync(context);
        // HasSucceeded is false both when the handler fails the requirement and when it leaves it
        // untouched.
        return context.HasSucceeded;
    }

    [Fact]
    public async Task PermissionComesFromTheUsersRoleClaimsOrTheAdminRole()
    {
        Assert.True(await Allowed("AgentsRead", "alice"));
        Assert.False(await Allowed("AgentEdit", "alice"));
        Assert.True(await Allowed("AgentEdit", "root"));
        Assert.False(await Allowed("AgentsRead", "nobody"));
    }
}
