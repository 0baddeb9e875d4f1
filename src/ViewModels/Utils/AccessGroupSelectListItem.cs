using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.ViewModels.Utils;
/// <inheritdoc/>
/// <summary>
/// Defines a selection list item for a drop down list with access group information added
/// </summary>
public class AccessGroupSelectListItem : SelectListItem
{
    /// <summary>
    /// Gets or sets the access group identifiers
    /// </summary>
    public string? AccessGroups { get; set; }
}
