using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Waits the given number of seconds.
/// </summary>
public sealed class WaitActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<WaitActivity>("Wait", "Waits the given number of seconds",
        [ActivityDefinitions.In, ActivityDefinitions.Success],
        [new ActivityParameter.PlainNumberParameter("Seconds", true) { Min = 0, DefaultValue = 1, DisplayOnBlock = true }]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        await Task.Delay(TimeSpan.FromSeconds(await context.RequiredNumberAsync("Seconds")), context.CancellationToken);
        return PortOutcomes.Success;
    }
}
