/*
 * Project form fields are a required name of at most 50 characters and an optional description.
 * Only the edit variant adds an id.
 */
namespace Master.ViewModels.Projects;

public record ProjectViewModel
{
    [Required]
    [MaxLength(50)]
    [Display(Name = "Name")]
    public string Name { get; set; } = null!;

    [Display(Name = "Description")]
    public string? Description { get; set; }
}

public record ProjectViewModelCreate : ProjectViewModel
{
    
}

public record ProjectViewModelEdit : ProjectViewModel
{
    public int Id { get; set; }
}
