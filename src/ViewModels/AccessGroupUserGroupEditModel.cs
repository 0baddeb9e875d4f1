/*
 * Form model for changing the role on an existing user group link. The user group is shown only as
 * text, while Roles offers the choices and RoleId receives the selection.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AccessGroupUserGroupEditModel
{
    public long AccessGroupId { get; set; }
    [Display(Name = "AccessGroup")]
    public string? Name { get; set; }
    [Display(Name = "UserGroupId")]
    public long UserGroupId { get; set; }
    [Display(Name = "UserGroup")]
    public string? UserGroup { get; set; }
    [Display(Name = "RoleId")]
    public Guid RoleId { get; set; }
    [Display(Name = "Role")]
    public IEnumerable<SelectListItem> Roles { get; set; } = [];
}
