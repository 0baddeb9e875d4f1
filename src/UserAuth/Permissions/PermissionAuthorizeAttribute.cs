using Microsoft.AspNetCore.Authorization;
using EVVIVIO.Master.Common.Enums;

namespace Master.UserAuth.Permissions;

/// <summary>
/// Authorization attribute that checks if the current user has a specific permission.
/// Use this attribute on Razor pages or controllers to ensure only authorized users can access the resource.
/// </summary>
public class PermissionAuthorizeAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PermissionAuthorizeAttribute"/> class.
    /// </summary>
    /// <param name="permissionEnum">The permission that is required to access the resource.</param>
    public PermissionAuthorizeAttribute(PermissionEnum permissionEnum)
    {
        // The policy name is the enum member's name, so a policy with exactly that name must be
        // registered for each permission used.
        Policy = permissionEnum.ToString();
    }
}
