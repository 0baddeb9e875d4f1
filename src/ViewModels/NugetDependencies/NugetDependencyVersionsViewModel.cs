/*
 * Pairs one dependency with an index model of its NuGet versions. Both start null until assigned.
 */
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.ViewModels.NugetDependencies;

public class NugetDependencyVersionsViewModel
{
    public DependencyViewModel Dependency { get; set; } = null!;

    public IndexViewModel<NugetDependencyVersionListItem> Versions { get; set; } = null!;
}
