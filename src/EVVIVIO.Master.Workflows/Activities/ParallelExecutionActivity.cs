using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Starts every activity linked to its Success port at once.
/// </summary>
public sealed class ParallelExecutionActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<ParallelExecutionActivity>("ParallelExecution", "Runs the linked branches at once",
        [ActivityDefinitions.In, ActivityDefinitions.Success], composition: PortCompositions.OR);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context) => Task.FromResult(PortOutcomes.Success);
}
