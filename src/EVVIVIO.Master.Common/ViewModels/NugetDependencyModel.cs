namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The fields of a NuGet feed package row that the packages list filters by (the filter field ids).
/// </summary>
public class NugetDependencyModel
{
    public string Name { get; set; }

    public List<long> AuthorsId { get; set; } = [];

    public List<long> TagsId { get; set; } = [];
}
