/*
 * Data shown when removing a user group from an access group. UserGroup and Role hold display text
 * only, while the two ids identify the link.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AccessGroupUserGroupDeleteModel
{
    public long AccessGroupId { get; set; }
    [Display(Name = "AccessGroup")]
    public string? Name { get; set; }
    [Display(Name = "UserGroupId")]
    public long UserGroupId { get; set; }
    [Display(Name = "UserGroup")]
    public string? UserGroup { get; set; }
    [Display(Name = "Role")]
    public string? Role { get; set; }
}
