using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// An activity the engine runs: what the designer offers of it, and what it does.
/// </summary>
public interface IActivity
{
    public enum Status
    {
        Undefined
    }

    ActivityDefinition Definition { get; }

    /// <summary>
    /// Runs the activity and gives the outcome whose links the run follows.
    /// </summary>
    Task<PortOutcomes> ExecuteAsync(ActivityContext context);
}
