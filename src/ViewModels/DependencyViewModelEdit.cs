/*
 * Holds only the fields editable on an existing dependency; Name carries no validation attributes
 * here, and the dependency type is absent.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public record DependencyViewModelEdit
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    [Display(Name = "Description")]
    public string? Description { get; set; }

    [Display(Name = "Tags")]
    public string? Tags { get; set; }
}
