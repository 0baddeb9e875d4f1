/*
 * Entity for a user group: name, display name, description, directory and private-item flags, with
 * members and admins kept as user-id link rows and access groups joined through
 * AccessGroupToUserGroup.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class UserGroup : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool IsActiveDirectoryGroup { get; set; }
    public bool UsePrivateItems { get; set; }
    public ICollection<UserGroupUser> UserGroupUsers { get; set; } = new List<UserGroupUser>();
    public ICollection<UserGroupAdmin> UserGroupAdmins { get; set; } = new List<UserGroupAdmin>();
    public ICollection<AccessGroupToUserGroup> AccessGroupToUserGroups { get; set; } = new List<AccessGroupToUserGroup>();
}
