/*
 * Same fields and validation as UserEditModel; it adds no members of its own.
 */
namespace Master.Models.IdentityModel
{
    public class UserEditFromProfileModel : UserEditModel
    {
    }
}
