/*
 * Link row naming one user, by Guid, as member of a user group.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class UserGroupUser
{
    public long UserGroupId { get; set; }
    public UserGroup UserGroup { get; set; } = null!;
    public Guid UserId { get; set; }
}
