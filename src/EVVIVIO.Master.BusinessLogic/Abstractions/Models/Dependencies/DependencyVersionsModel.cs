namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

/// <summary>
/// The versions of a dependency for the V1 API.
/// </summary>
public class DependencyVersionsModel
{
    public List<DependencyVersionModel> Versions { get; set; } = [];
}
