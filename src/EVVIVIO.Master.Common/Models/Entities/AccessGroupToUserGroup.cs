namespace EVVIVIO.Master.Common.Models.Entities;

public class AccessGroupToUserGroup
{
    public long AccessGroupId { get; set; }
    public AccessGroup AccessGroup { get; set; } = null!;
    public long UserGroupId { get; set; }
    public UserGroup UserGroup { get; set; } = null!;
}
