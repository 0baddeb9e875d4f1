using EVVIVIO.Master.Common.Identity;

namespace EVVIVIO.Master.Common.Extensions;

public static class MasterUserExtensions
{
    /// <summary>
    /// True for an administrator, who may set every field of an item whatever its access group.
    /// </summary>
    public static bool IsRalterixUser(this IMasterUser user) => user.IsAdmin;
}
