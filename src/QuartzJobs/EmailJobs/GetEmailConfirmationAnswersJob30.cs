/*
 * Polls workflows that are paused on a ConfirmationActivity, asks the confirmation service which
 * answer each one has received, and publishes one resume message per answer. Each waiting state
 * becomes a request holding its activity, workflow instance and schema ids and a mail account id
 * read from the state's serialized parameters. Duplicate requests are dropped before a single
 * batched service call. DisallowConcurrentExecution keeps Quartz from starting a second poll while
 * one is still running.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Extensions;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using EVVIVIO.Master.Workflows.Core.Workflows;
using Quartz;

namespace Master.QuartzJobs.EmailJobs;

[DisallowConcurrentExecution()]
public class GetEmailConfirmationAnswersJob30 : MasterJob<GetEmailConfirmationAnswersJob30>
{
    private readonly IWorkflowAwaitingStateService _awaitingStateService;
    private readonly IConfirmationService _confirmationService;
    private readonly InternalEventObservable<WorkflowReadyToResumeMessage> _workflowREadyToResumeObservable;

    public static readonly JobKey Key = new(nameof(GetEmailConfirmationAnswersJob30), FireForgetGroup);

    public GetEmailConfirmationAnswersJob30(
        IWorkflowAwaitingStateService awaitingStateService,
        IConfirmationService confirmationService,
        InternalEventObservable<WorkflowReadyToResumeMessage> workflowREadyToResumeObservable,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<GetEmailConfirmationAnswersJob30> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _awaitingStateService = awaitingStateService;
        _workflowREadyToResumeObservable = workflowREadyToResumeObservable;
        _confirmationService = confirmationService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // The activity type's full name is the filter, so only states waiting on
        // ConfirmationActivity come back. An empty list skips the service call and publishes
        // nothing.
        var awaitingStates = await _awaitingStateService.ListCurrentAwaitingStatesAsync(typeof(ConfirmationActivity).FullName!);

        if (awaitingStates.Count > 0)
        {
            // Every listed state must carry an ActivityId, because reading .Value on a null one
            // throws InvalidOperationException and ends the whole run. Distinct removes duplicates
            // only as far as ConfirmationPathRequest defines equality.
            var confirmationPathRequests = awaitingStates
                .Select(x => new ConfirmationPathRequest()
                {
                    ActivityId = x.ActivityId!.Value,
                    WorkflowInstanceId = x.WorkflowInstanceId,
                    WorkflowSchemaId = x.WorkflowSchemaId,
                    MailAccountId = ExtractMailAccountIdFromPayload(x.Payload)
                })
                .Distinct()
                .ToList();

            var responses = await _confirmationService.GetConfirmationResponsesAsync(confirmationPathRequests);

            foreach (var response in responses)
            {
                // The response's Path is sent as the only event name in the resume message for
                // that workflow instance and activity.
                var eventName = response.Path;

                await _workflowREadyToResumeObservable.PublishAsync(
                    new WorkflowReadyToResumeMessage(response.WorkflowSchemaId, response.WorkflowInstanceId, response.ActivityId, [eventName])
                );
            }
        }
    }

    /// <summary>
    /// Returns the SenderMailAccountId selector value from the serialized activity parameters. It
    /// returns null when the payload is null or empty, when the parameter or its inner value is
    /// absent, or when deserialization or lookup throws. In that last case the error is logged and
    /// swallowed, so one bad payload leaves that request without an account id and the rest of the
    /// poll carries on.
    /// </summary>
    private long? ExtractMailAccountIdFromPayload(string payload)
    {
        if (string.IsNullOrEmpty(payload))
            return null;

        try
        {
            var activityParameters = ActivityParametersSerializer.Deserialize(payload);

            return activityParameters.GetParameter<ActivityParameter.SelectorParameter<SelectorData.LongData>>("SenderMailAccountId")?.Value?.Value;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Payload deserialization failed");
        }

        return null;
    }
}
