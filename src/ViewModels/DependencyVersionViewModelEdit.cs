/*
 * The edit form adds the id of the version being changed.
 */
namespace Master.ViewModels;

public record DependencyVersionViewModelEdit : DependencyVersionViewModel
{
    public int Id { get; set; }
}
