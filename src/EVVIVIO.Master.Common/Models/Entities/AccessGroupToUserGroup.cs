namespace EVVIVIO.Master.Common.Models.Entities;

public class AccessGroupToUserGroup
{
    public long AccessGroupId { get; set; }
    public AccessGroup AccessGroup { get; set; } = null!;
    public long UserGroupId { get; set; }
    public UserGroup UserGroup { get; set; } = null!;

    /// <summary>
    /// The role whose permissions the user group's members have in the access group; empty when
    /// links carry no role.
    /// </summary>
    public Guid RoleId { get; set; }
}
