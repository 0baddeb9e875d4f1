/*
 * Extends the dependency form with the first version to create alongside it.
 */
using System.ComponentModel.DataAnnotations;
using Master.Resources;

namespace Master.ViewModels;

public record DependencyViewModelCreate : DependencyViewModel
{
    public DependencyVersionViewModelCreate Version { get; set; } = null!;
}
