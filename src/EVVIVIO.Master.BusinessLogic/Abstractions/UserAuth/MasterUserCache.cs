using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;

public class MasterUserCache
{
    /// <summary>
    /// Permissions the user has in each access group, by access group id.
    /// </summary>
    public Dictionary<long, List<PermissionEnum>> AccessGroupPermissionsDict { get; set; } = [];

    public List<PermissionEnum> UserRolesPermissionList { get; set; } = [];

    public bool UsesPrivateItems { get; set; }
}
