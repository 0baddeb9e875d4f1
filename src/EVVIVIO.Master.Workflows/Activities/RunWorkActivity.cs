/*
 * Workflow activity that launches a work definition, waits for the resulting work item to end, and
 * then reports the item's id, status and result. The launch returns no id, so the activity first
 * records the highest work item id of the definition. After starting, it takes the first item
 * above that id. It then polls the item every two seconds until its status leaves the running set.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Starts a work definition through the work service and waits until the work item it queued
/// ends: Success when the robot finished with Ok, Error otherwise.
/// </summary>
public sealed class RunWorkActivity : IActivity
{
    /// <summary>
    /// Each poll is one database read; only the run's cancellation token ends the wait early.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Any status outside this set ends the wait; only Ok then counts as success.
    /// </summary>
    private static readonly WorkStatus[] Running = [WorkStatus.None, WorkStatus.New, WorkStatus.InDeploy, WorkStatus.InWork];

    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<RunWorkActivity>("RunWork", "Runs a work definition on a robot and waits for its end",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.Error],
        [new ActivityParameter.SelectorParameter<SelectorData.LongData>("WorkId", true, ParameterSourceTypes.NotInheritWorkParameter) { DisplayOnBlock = true }],
        [new ActivityResult("WorkItemId", ActivityDataTypes.Number), new ActivityResult("Status", ActivityDataTypes.String), new ActivityResult("Result", ActivityDataTypes.Text)]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var workDefinitionId = await context.RequiredNumberAsync("WorkId");
        var database = context.Services.GetRequiredService<IMasterDatabaseFactory>();
        // The work service gives no id back: the item is the first one of the definition queued
        // after the start.
        var lastId = await database.QueryAsync<WorkItem, long>(async q => await q.Where(i => i.WorkDefinitionId == workDefinitionId).MaxAsync(i => (long?)i.Id) ?? 0);
        // Manual and MCP starts map to their own start types; every other workflow start counts as
        // scheduled. The schema and block ids are passed along with the launch.
        await context.Services.GetRequiredService<IWorkService>().HandleWorkStartAsync(new WorkLaunchModel
        {
            WorkDefinitionId = workDefinitionId,
            StartType = context.Run.StartType switch
            {
                WorkflowStartTypes.Manual => StartType.Manual,
                WorkflowStartTypes.LaunchFromMcp => StartType.Api,
                _ => StartType.Scheduled,
            },
            ValidateResources = true,
            WorkflowSchemaId = context.Run.SchemaId,
            WorkflowSchemaBlockId = context.Activity.Id,
        }, context.CancellationToken);

        // Takes the lowest id above the mark. Finding none means the start created no item, and
        // the activity throws.
        var item = await database.QueryAsync<WorkItem, WorkItem?>(q => q.Where(i => i.WorkDefinitionId == workDefinitionId && i.Id > lastId).OrderBy(i => i.Id).FirstOrDefaultAsync())
                   ?? throw new InvalidOperationException($"Work definition {workDefinitionId} queued no work item.");
        // There is no overall time limit, so an item that stays in a running status keeps the
        // activity waiting until cancellation.
        while (Running.Contains(item.WorkStatus))
        {
            await Task.Delay(PollInterval, context.CancellationToken);
            // Re-read by id on every round; a deleted item throws instead of leaving the loop
            // waiting.
            item = await database.GetByIdAsync<WorkItem>(item.Id) ?? throw new InvalidOperationException($"Work item {item.Id} was removed.");
        }

        context.SetResult("WorkItemId", ActivityDataTypes.Number, item.Id.ToString(CultureInfo.InvariantCulture));
        context.SetResult("Status", ActivityDataTypes.String, item.WorkStatus.ToString());
        context.SetResult("Result", ActivityDataTypes.Text, item.ExecutionResult);
        context.Comment = $"Work item {item.Id} ended with {item.WorkStatus}";
        // Results are stored before the port is chosen. Only Ok takes Success, and every other
        // final status takes Error.
        return item.WorkStatus == WorkStatus.Ok ? PortOutcomes.Success : PortOutcomes.Error;
    }
}
