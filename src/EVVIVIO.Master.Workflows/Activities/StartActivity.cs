using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Where a run begins; its results are the parameters of the workflow.
/// </summary>
public sealed class StartActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<StartActivity>("Start", "Begins the workflow", [ActivityDefinitions.Success]);

    public Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        foreach (var parameter in context.Run.Parameters)
        {
            context.SetResult(parameter.Name, ActivityDataTypes.String, context.Run.ParameterText(parameter));
        }

        return Task.FromResult(PortOutcomes.Success);
    }
}
