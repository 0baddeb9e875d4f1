/*
 * Id and name of the dependency that a version form belongs to.
 */
namespace Master.ViewModels;

public record DependencyDependencyVersionsViewModel
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
