namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

/// <summary>
/// Outcome of deleting a host: deletion is refused while agents are bound to it.
/// </summary>
public class HostDeleteResult
{
    public bool HasAnyDependencies { get; set; }

    /// <summary>
    /// The deleted host's name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The agents bound to the host, id to name.
    /// </summary>
    public Dictionary<long, string> DependentAgents { get; set; } = new();
}
