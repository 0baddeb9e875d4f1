namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// Outcome of deleting an access group: deletion is refused while other records reference it.
/// </summary>
public class AccessGroupDeleteResult
{
    public bool HasAnyDependencies => Dependencies.Count > 0;

    /// <summary>
    /// The kinds of records (entity names) that still belong to the access group.
    /// </summary>
    public List<string> Dependencies { get; } = [];
}
