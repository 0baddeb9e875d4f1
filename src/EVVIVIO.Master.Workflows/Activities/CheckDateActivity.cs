/*
 * Workflow activity whose outcome depends only on the clock and its From and To parameters. It
 * sets no results, and an unset or wrongly typed bound counts as open.
 */
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Success when the present time lies between From and To (either may be left open), else Failure.
/// </summary>
public sealed class CheckDateActivity : IActivity
{
    /// <summary>
    /// Both bounds are shown on the block and neither is required.
    /// </summary>
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<CheckDateActivity>("CheckDate", "Checks that the present time lies in a period",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.No],
        [new ActivityParameter.DateTimeParameter("From") { DisplayOnBlock = true }, new ActivityParameter.DateTimeParameter("To") { DisplayOnBlock = true }]);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        // Uses local time, and DateTime comparison ignores Kind, so From and To are compared as
        // their stored clock values.
        var now = DateTime.Now;
        var from = (context.Parameter("From") as ActivityParameter.DateTimeParameter)?.Value;
        var to = (context.Parameter("To") as ActivityParameter.DateTimeParameter)?.Value;
        // Both bounds are inclusive, e.g. From 09:00 and To 17:00 still accept exactly 17:00.
        var inside = (from == null || from <= now) && (to == null || now <= to);
        return Task.FromResult(inside ? PortOutcomes.Success : PortOutcomes.Failure);
    }
}
