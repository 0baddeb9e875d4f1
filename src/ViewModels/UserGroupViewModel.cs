using System.Resources;
using Master.Resources;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

/// <summary>
/// Form model for a user access group and its administrators.
/// </summary>
public class UserGroupViewModel
{
    /// <summary>
    /// Groups identification.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Name of the group.
    /// </summary>
    [Required]
    [MaxLength(50)]
    [Display(Name = "Name")]
    public required string Name { get; set; }

    /// <summary>
    /// Description of the groups.
    /// </summary>
    [Display(Name = "Description")]
    public string Description { get; set; }

    /// <summary>
    /// Other than active directory (Identity server) group flag.
    /// </summary>
    [Display(Name = "IsActiveDirectoryGroup")]
    public bool IsActiveDirectoryGroup { get; set; }

    /// <summary>
    /// Private item flag.
    /// </summary>
    [Display(Name = "UsePrivate")]
    public bool UsePrivateItems { get; set; }

    /// <summary>
    /// Detect if active directory is available.
    /// </summary>
    public bool IsActiveDirectoryAvailable { get; set; }

    /// <summary>
    /// Administrators are held by Guid, unlike the int Id of the group.
    /// </summary>
    [Display(Name = "UserGroupAdmins")]
    public List<Guid> UserGroupAdmins { get; set; }

    /// <summary>
    /// Bound from the posted form as well, so the user choices come back with the post.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> AssignableUsers { get; set; } = [];

    /// <summary>
    /// Minimum length value passed to the page along with the active directory settings.
    /// </summary>
    public int AdMinLength { get; set; }
}

/// <summary>
/// Subclasses add no members; each gives its page a separate type.
/// </summary>
public class UserGroupViewModelCreate : UserGroupViewModel
{
}

public class UserGroupViewModelDelete : UserGroupViewModel
{
}

public class UserGroupViewModelEdit : UserGroupViewModel
{
}
