using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities.Gateways;

/// <summary>
/// Joins branches: goes on once all its incoming links have brought a branch (the engine counts
/// the arrivals).
/// </summary>
public sealed class SyncGateway : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<SyncGateway>("Sync", "Waits for all incoming branches",
        [ActivityDefinitions.In, ActivityDefinitions.Success]);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context) => Task.FromResult(PortOutcomes.Success);
}
