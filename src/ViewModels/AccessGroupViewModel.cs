/*
 * Form model for an access group, where Name is required and Description is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AccessGroupViewModel
{
    public int Id { get; set; }
    [Required]
    [Display(Name = "Name")]
    public string? Name { get; set; }
    [Display(Name = "Description")]
    public string? Description { get; set; }
}
