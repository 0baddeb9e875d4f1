/*
 * Adds a selected version string and the list of available versions to the dependency fields. Both
 * default to empty.
 */
namespace Master.ViewModels.NugetDependencies;

public record NugetDependencyVerionViewModelDelete : DependencyViewModel
{
    [Display(Name = "Version")]
    public string Version
    {
        get => field!;
        init => field = value;
    } = string.Empty;

    public string[] Versions
    {
        get => field;
        init => field = value;
    } = [];
}
