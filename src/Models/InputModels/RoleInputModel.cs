/*
 * A role with a nested permission map; both start as null! and must be assigned.
 */
using EVVIVIO.Master.Common.UserAuth;

namespace Master.Models.InputModels
{
    public class RoleInputModel
    {
        public MasterAppRole Role { get; set; } = null!;

        public Dictionary<string, Dictionary<string, bool>> Permissions { get; set; } = null!;
    }
}
