using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities.Gateways;

/// <summary>
/// Joins branches: each branch that arrives goes on (the way back of a loop, for one).
/// </summary>
public sealed class MergeGateway : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<MergeGateway>("Merge", "Goes on with each branch that arrives",
        [ActivityDefinitions.In, ActivityDefinitions.Success]);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context) => Task.FromResult(PortOutcomes.Success);
}
