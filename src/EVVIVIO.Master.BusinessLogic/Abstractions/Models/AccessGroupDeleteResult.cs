namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// Outcome of deleting an access group: deletion is refused while other records reference it.
/// </summary>
public class AccessGroupDeleteResult
{
    public bool HasAnyDependencies { get; set; }
}
