/*
 * Workflow activity that takes the next item of the queue chosen by its DataQueue parameter,
 * through the data queue workflow service. It publishes the item's id, data and reference as
 * results for later activities.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Takes the next item of a data queue into processing; Failure when the queue has none.
/// </summary>
public sealed class GetQueueElementActivity : IActivity
{
    /// <summary>
    /// Declares the three results later blocks can read; ItemId holds the text of a number.
    /// </summary>
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<GetQueueElementActivity>("GetQueueElement", "Takes the next item of a data queue",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.No, ActivityDefinitions.Error],
        [new ActivityParameter.SelectorParameter<SelectorData.LongData>("DataQueue", true, ParameterSourceTypes.DataQueues) { DisplayOnBlock = true }],
        [new ActivityResult("ItemId", ActivityDataTypes.Number), new ActivityResult("Data", ActivityDataTypes.Text), new ActivityResult("Reference", ActivityDataTypes.String)]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var item = await context.Services.GetRequiredService<IDataQueuesWorkflowService>().TakeNextAsync(await context.RequiredNumberAsync("DataQueue"));
        // An empty queue does not throw: the run goes on over Failure, with a comment and no
        // results set.
        if (item == null)
        {
            context.Comment = "The queue has no item to take";
            return PortOutcomes.Failure;
        }

        // The invariant culture keeps the id parseable later, e.g. by ConditionActivity's decimal
        // comparison.
        context.SetResult("ItemId", ActivityDataTypes.Number, item.Id.ToString(CultureInfo.InvariantCulture));
        context.SetResult("Data", ActivityDataTypes.Text, item.Data);
        context.SetResult("Reference", ActivityDataTypes.String, item.Reference);
        return PortOutcomes.Success;
    }
}
