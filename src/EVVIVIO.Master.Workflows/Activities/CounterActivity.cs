using System.Globalization;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Counts its runs within a workflow run: Success while the count stays within the limit; past
/// the limit it starts again from zero and goes on over its Failure port (the end of a loop).
/// </summary>
public sealed class CounterActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<CounterActivity>("Counter", "Counts the passes of a loop up to a limit",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.No],
        [new ActivityParameter.PlainNumberParameter("Limit", true) { Min = 1, DefaultValue = 1, DisplayOnBlock = true }],
        [new ActivityResult("Value", ActivityDataTypes.Number)]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var limit = await context.RequiredNumberAsync("Limit");
        var value = context.Run.Counters.AddOrUpdate(context.Activity.Id, 1, (_, v) => v + 1);
        if (value > limit)
        {
            context.Run.Counters[context.Activity.Id] = 0;
            context.Comment = $"Limit {limit} reached";
            return PortOutcomes.Failure;
        }

        context.SetResult("Value", ActivityDataTypes.Number, value.ToString(CultureInfo.InvariantCulture));
        return PortOutcomes.Success;
    }
}
