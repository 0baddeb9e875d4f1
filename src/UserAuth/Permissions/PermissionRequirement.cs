/*
 * Resolves permission requirements by looking up the signed-in user and the claims attached to
 * their roles. Anonymous principals are left unresolved, while principals that pass the
 * application-authenticated check with a "hub" target succeed at once. Otherwise the user is found
 * by id, falling back to name. If neither lookup finds one, only principals that pass the agent
 * check succeed. A found user succeeds when any of their roles is named "Admin" or carries a
 * "RolePermission" claim equal to the required permission string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using System.Security.Claims;

namespace Master.UserAuth.Permissions;

/// <summary>
/// A custom authorization requirement that checks if the user has a specific permission.
/// </summary>
internal class PermissionRequirement : IAuthorizationRequirement
{
    /// <summary>
    /// The permission is a plain string, compared exactly against the values of role claims.
    /// </summary>
    public PermissionRequirement(string permission)
    {
        Permission = permission;
    }

    /// <summary>
    /// Gets the permission that is required for authorization.
    /// </summary>
    public string Permission { get; private set; }
}

internal class PermissionRequirementHandler : AuthorizationHandler<PermissionRequirement>
{
    private readonly IUserReadService _userReadService;
    private readonly IRoleReadService _roleReadService;

    public PermissionRequirementHandler(IUserReadService userReadService,
        IRoleReadService roleReadService)
    {
        _userReadService = userReadService;
        _roleReadService = roleReadService;
    }

    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        // Returning without Succeed leaves the requirement unmet by this handler; other handlers
        // may still meet it.
        if (context.User.Identity.Name is null)
        {
            return;
        }

        var targetClaim = context.User.FindFirst(f => f.Type == "target")?.Value;
        if (context.User.IsApplicationAuthenticated() && targetClaim == "hub")
        {
            context.Succeed(requirement);
            return;
        }

        EVVIVIO.Master.Common.UserAuth.MasterAppUser? user = null;
        string userId = context.User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (!string.IsNullOrEmpty(userId))
        {
            user = await _userReadService.FindByIdAsync(userId);
        }

        string getUserName;
        if (user is null && !string.IsNullOrEmpty(getUserName = context.User.FindFirstValue(ClaimTypes.Name)))
        {
            user = await _userReadService.FindByNameAsync(getUserName);
        }

        if (user is null)
        {
            if (context.User.IsAgent())
                context.Succeed(requirement);

            return;
        }

        var roleStrings = await _userReadService.GetRolesAsync(user.Id);

        var allRoles = await _roleReadService.GetAllAsync();
        // The user's role names are matched against the full role list to get role entities, whose
        // ids are needed to load claims; a name with no matching entity is dropped.
        var roles = allRoles.Where(r=> roleStrings.Contains(r.Name)).ToList();

        //if any of the user's roles is 'Admin', then they are authorized to access all resources.
        if (roles.Exists(r => r.Name == "Admin"))
        {
            // There is no return after the Admin success, so role claims are still loaded and
            // checked below.
            context.Succeed(requirement);
        }

        var claims = new List<Claim>();
        foreach (var role in roles)
        {
            IList<Claim> roleClaims = await _roleReadService.GetClaimsAsync(role.Id);
            claims.AddRange(roleClaims);
        }
        claims = claims.Distinct().ToList();

        var roleClaim = claims.Find(w => w.Type == "RolePermission" && w.Value == requirement.Permission);
        if (roleClaim != null)
        {
            context.Succeed(requirement);
        }
    }
}
