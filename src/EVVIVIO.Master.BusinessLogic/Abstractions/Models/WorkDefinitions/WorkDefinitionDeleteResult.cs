namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;

/// <summary>
/// Outcome of deleting a work definition; it is not deleted while something depends on it.
/// </summary>
public class WorkDefinitionDeleteResult
{
    public bool HasAnyDependencies { get; set; }

    public bool HasQueue { get; set; }

    /// <summary>
    /// Dependent workflows by id and name.
    /// </summary>
    public Dictionary<long, string> WorkflowSchemas { get; set; } = [];

    /// <summary>
    /// Dependent schedulers by id and name.
    /// </summary>
    public Dictionary<long, string> Schedulers { get; set; } = [];

    /// <summary>
    /// Dependent event subscriptions by id and name.
    /// </summary>
    public Dictionary<long, string> EventSubscriptions { get; set; } = [];
}
