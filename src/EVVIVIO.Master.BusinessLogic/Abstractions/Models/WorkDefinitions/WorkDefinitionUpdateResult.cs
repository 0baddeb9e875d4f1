namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;

public class WorkDefinitionUpdateResult
{
    /// <summary>
    /// The work definition takes its work from a work queue.
    /// </summary>
    public bool HasQueue { get; set; }
}
