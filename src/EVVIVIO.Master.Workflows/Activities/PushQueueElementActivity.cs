/*
 * Workflow activity that passes its queue, data, reference and priority parameters to the data
 * queue workflow service. It publishes the new item's id as a result.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Adds an item to a data queue.
/// </summary>
public sealed class PushQueueElementActivity : IActivity
{
    /// <summary>
    /// Only the queue is read as required; data, reference and priority may be left empty.
    /// </summary>
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<PushQueueElementActivity>("PushQueueElement", "Adds an item to a data queue",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.Error],
        [
            new ActivityParameter.SelectorParameter<SelectorData.LongData>("DataQueue", true, ParameterSourceTypes.DataQueues) { DisplayOnBlock = true },
            new ActivityParameter.MultilineTextParameter("Data"),
            new ActivityParameter.PlainTextParameter("Reference"),
            new ActivityParameter.SelectorParameter<SelectorData.QueueItemPriorityData>("Priority", false, ParameterSourceTypes.QueueItemPriority),
        ],
        [new ActivityResult("ItemId", ActivityDataTypes.Number)]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        // An unset priority becomes 0, and the number is cast to int before it is passed on.
        var id = await context.Services.GetRequiredService<IDataQueuesWorkflowService>().PushAsync(
            await context.RequiredNumberAsync("DataQueue"),
            await context.TextAsync("Data"),
            await context.TextAsync("Reference"),
            (int)(await context.NumberAsync("Priority") ?? 0));
        // Written with the invariant culture, in the same form GetQueueElementActivity uses.
        context.SetResult("ItemId", ActivityDataTypes.Number, id.ToString(CultureInfo.InvariantCulture));
        // This method returns Success whenever the push does not throw; it never returns Error
        // itself.
        return PortOutcomes.Success;
    }
}
