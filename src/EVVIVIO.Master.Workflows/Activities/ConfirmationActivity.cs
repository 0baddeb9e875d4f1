using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Core.Workflows;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Waits for a confirmation answer. Its answers are the parameters with numeric names that the
/// designer adds ("1", "2", ...); the run leaves by the links whose port is named after the answer
/// path given. While it waits, its parameters are kept as an awaiting state, where the mail
/// polling job finds the mail account to read the answers from.
/// </summary>
public sealed class ConfirmationActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<ConfirmationActivity>("Confirmation", "Waits for a confirmation answer",
        [ActivityDefinitions.In],
        [new ActivityParameter.SelectorParameter<SelectorData.LongData>("SenderMailAccountId", true, ParameterSourceTypes.ImapMailAccounts) { DisplayOnBlock = true }]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var run = context.Run;
        var activityId = context.Activity.Id;
        var states = context.Services.GetRequiredService<IWorkflowAwaitingStateService>();
        var answer = context.Services.GetRequiredService<WorkflowResumptions>().WaitAsync(run.InstanceId, activityId, context.CancellationToken);
        await states.AddAsync(new WorkflowAwaitingState
        {
            WorkflowSchemaId = run.SchemaId, WorkflowInstanceId = run.InstanceId, ActivityId = activityId,
            ActivityTypeFullName = typeof(ConfirmationActivity).FullName!, Payload = ActivityParametersSerializer.Serialize(context.Activity.Parameters),
            CreatedAt = DateTime.UtcNow,
        });

        List<string> events;
        try
        {
            events = await answer;
        }
        finally
        {
            await states.RemoveAsync(run.InstanceId, activityId);
        }

        context.Port = events.FirstOrDefault() ?? throw new InvalidOperationException("The confirmation was resumed without an answer.");
        context.Comment = $"Answer: {context.Port}";
        return PortOutcomes.Success;
    }
}
