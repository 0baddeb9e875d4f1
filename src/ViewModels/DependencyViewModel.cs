/*
 * Carries a dependency's id, name, type, optional description and tags, with validation rules that
 * the derived create and delete records inherit.
 */
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.Enums;
using Master.Resources;

namespace Master.ViewModels;

public record DependencyViewModel
{
    public int Id { get; set; }

    [Display(Name = "Name")]
    [Required]
    [RegularExpression(@"^[a-zA-Z0-9\.\-]{1,}$", ErrorMessageResourceName = "InvalidDependencyNameAttribute", ErrorMessageResourceType = typeof(ValidationMessages))]
    [MaxLength(232)]
    public string Name { get; set; } = null!;

    [Display(Name = "Description")]
    public string? Description { get; set; }

    [Display(Name = "DependencyType")]
    [Required]
    public DependencyType FileType { get; set; }

    [Display(Name = "Tags")]
    public string? Tags { get; set; }
}
