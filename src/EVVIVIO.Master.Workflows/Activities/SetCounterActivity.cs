using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Sets the count of a Counter activity of the workflow.
/// </summary>
public sealed class SetCounterActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<SetCounterActivity>("SetCounter", "Sets the count of a counter",
        [ActivityDefinitions.In, ActivityDefinitions.Success],
        [
            new ActivityParameter.SelectorParameter<SelectorData.GuidData>("Counter", true, ParameterSourceTypes.Activities) { DisplayOnBlock = true },
            new ActivityParameter.PlainNumberParameter("Value", true) { Min = 0, DefaultValue = 0, DisplayOnBlock = true },
        ]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var counter = Guid.TryParse(await context.TextAsync("Counter"), out var id) && context.Run.Sequence.Activities.Any(a => a.Id == id)
            ? id
            : throw new InvalidOperationException("The counter to set is not an activity of this workflow.");
        context.Run.Counters[counter] = await context.RequiredNumberAsync("Value");
        return PortOutcomes.Success;
    }
}
