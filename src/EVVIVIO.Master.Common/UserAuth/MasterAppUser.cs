/*
 * Identity user type that adds no members to IdentityUser.
 */
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.Common.UserAuth;

public class MasterAppUser : IdentityUser
{
}
