/*
 * Adds an original NuGet name, defaulting to empty, to the create fields.
 */
namespace Master.ViewModels.NugetDependencies;

public record NugetDependencyVersionViewModelCreate : DependencyViewModelCreate
{
    public string OriginalNugetName
    {
        get => field!;
        init => field = value;
    } = string.Empty;
}
