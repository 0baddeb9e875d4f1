namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// A page of dependencies for the V1 API.
/// </summary>
public class DependenciesListModel
{
    public List<DependencySummaryModel> Dependencies { get; set; } = [];
}
