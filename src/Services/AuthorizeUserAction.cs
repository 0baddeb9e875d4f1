using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Master.Services;

/// <summary>
/// Requires the permission of a screen action: as an attribute through the permission's policy,
/// or at once through <see cref="OnAuthorizationDirect"/>.
/// </summary>
public sealed class AuthorizeUserAction : AuthorizeAttribute
{
    private readonly PermissionEnum _permission;

    public AuthorizeUserAction(ActionType action)
    {
        _permission = action switch
        {
            ActionType.IndexProject_Master => PermissionEnum.ProjectsGet,
            ActionType.ProjectAdd_Master => PermissionEnum.ProjectsCreate,
            ActionType.ProjectEdit_Master => PermissionEnum.ProjectsEdit,
            _ => throw new ArgumentOutOfRangeException(nameof(action)),
        };
        Policy = _permission.ToString();
    }

    /// <exception cref="UnauthorizedAccessException">the current user lacks the permission</exception>
    public void OnAuthorizationDirect(Controller controller)
    {
        var user = controller.HttpContext.RequestServices.GetRequiredService<IMasterUser>();
        if (!user.HasPermissionAsync(_permission).GetAwaiter().GetResult())
        {
            throw new UnauthorizedAccessException($"Permission {_permission} required");
        }
    }
}
