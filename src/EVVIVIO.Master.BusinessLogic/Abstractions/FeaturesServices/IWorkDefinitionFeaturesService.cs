using Master.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.FeaturesServices;

/// <summary>
/// Work definitions as rows of a screen's table.
/// </summary>
public interface IWorkDefinitionFeaturesService<T>
{
    /// <summary>
    /// The full rows of those of <paramref name="workDefinitions"/> that run the project version
    /// (named, or the project's active one where they name none).
    /// </summary>
    Task<List<T>> GetByIdsForTableList(IEnumerable<WorkDefinitionViewModelTable> workDefinitions, long projectVersionId);
}
