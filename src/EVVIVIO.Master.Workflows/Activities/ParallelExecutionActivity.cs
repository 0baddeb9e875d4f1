using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Runs the block's tasks (the RunWork activities its task parameters name) all at once and goes on
/// when they are done: Success when every task succeeded, Error naming the tasks that failed.
/// Then every activity linked to its Success port starts at once.
/// </summary>
public sealed class ParallelExecutionActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<ParallelExecutionActivity>("ParallelExecution", "Runs the linked branches at once",
        [ActivityDefinitions.In, ActivityDefinitions.Success], composition: PortCompositions.OR);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var tasks = context.Activity.Parameters.OfType<ActivityParameter.ChildRunWorkActivityParameter>()
            .Select(p => context.Run.Sequence.Activities.FirstOrDefault(a => a.Id == p.TargetActivityId))
            .OfType<ActivityModel>().ToList();
        var outcomes = await context.Services.GetRequiredService<WorkflowRunner>().RunTasksAsync(context.Run, tasks, context.CancellationToken);
        var failed = tasks.Where((_, i) => outcomes[i] == PortOutcomes.Error).Select(t => t.Name).ToList();
        if (failed.Count == 0)
        {
            return PortOutcomes.Success;
        }

        context.Comment = $"Tasks failed: {string.Join(", ", failed)}";
        return PortOutcomes.Error;
    }
}
