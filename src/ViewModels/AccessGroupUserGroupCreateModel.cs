/*
 * Form model for linking a user group to an access group with a role. The two select lists supply
 * the choices, and the chosen ids come back in UserGroupId and RoleId.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AccessGroupUserGroupCreateModel
{
    public long AccessGroupId { get; set; }
    [Display(Name = "AccessGroup")]
    public string? Name { get; set; }
    [Display(Name = "UserGroupId")]
    public long UserGroupId { get; set; }
    [Display(Name = "RoleId")]
    public Guid RoleId { get; set; }
    [Display(Name = "UserGroup")]
    public IEnumerable<SelectListItem> AvailableUserGroups { get; set; } = [];
    [Display(Name = "Role")]
    public IEnumerable<SelectListItem> Roles { get; set; } = [];
}
