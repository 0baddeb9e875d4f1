/*
 * User group form model with member user ids and the users that can be assigned. The edit variant
 * can be built from a UserGroup entity by copying its fields and collecting the UserId of each
 * membership row.
 */
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels.UserGroupsFacade;

public class UserGroupsFacadeViewModel
{
    public long Id { get; set; }

    [Display(Name = "Name")]
    public string Name { get; set; } = null!;

    [Display(Name = "Description")]
    public string Description { get; set; } = null!;

    [Display(Name = "IsActiveDirectoryGroup")]
    public bool IsActiveDirectoryGroup { get; set; } = false;

    [Display(Name = "Users")]
    public List<Guid> Users { get; set; } = new List<Guid>();

    [BindProperty]
    public List<SelectListItem> AssignableUsers { get; set; } = [];
}

public sealed class UserGroupsFacadeViewModelEdit : UserGroupsFacadeViewModel
{
    /// <summary>
    /// The explicit parameterless constructor lets model binding create the object, since the
    /// entity constructor would otherwise be the only one.
    /// </summary>
    public UserGroupsFacadeViewModelEdit()
    {
    }

    public UserGroupsFacadeViewModelEdit(UserGroup userGroup)
    {
        Id = userGroup.Id;
        Name = userGroup.Name;
        Description = userGroup.Description;
        IsActiveDirectoryGroup = userGroup.IsActiveDirectoryGroup;
        // A null membership collection gives an empty Users list instead of throwing.
        Users = (userGroup.UserGroupUsers ?? new List<UserGroupUser>())
            .Select(ug => ug.UserId)
            .ToList();
    }
}
