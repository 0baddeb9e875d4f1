/*
 * Identity role type with a parameterless constructor and one that passes the role name to
 * IdentityRole.
 */
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.Common.UserAuth;

public class MasterAppRole : IdentityRole
{
    public MasterAppRole()
    {
    }

    public MasterAppRole(string roleName) : base(roleName)
    {
    }
}
