/*
 * Assigns workflow activities to palette groups on the canvas by matching an activity type's full
 * name against a fixed list for each group. GetUiGroup is the only lookup and reads
 * AvailableGroups on every call.
 */
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Activities.Gateways;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public static class ActivityGroupMapping
{
    /// <summary>
    /// Each activity name should appear in only one list, because GetUiGroup uses SingleOrDefault
    /// and a name listed under two groups makes it throw.
    /// </summary>
    public static readonly List<(ActivityUiGroup Group, List<string> ActivityUniqueNames)> AvailableGroups =
    [
        (ActivityUiGroup.Undefined, ["", "Undefined"]),
        (ActivityUiGroup.Common, [
            typeof(RunWorkActivity).FullName,
            typeof(ParallelExecutionActivity).FullName,
            typeof(QueueDistributorActivity).FullName,
            typeof(ConditionActivity).FullName, typeof(HttpRequestActivity).FullName, 
            typeof(WaitActivity).FullName,
            typeof(CounterActivity).FullName, typeof(SetCounterActivity).FullName,
            typeof(ParseDictionaryActivity).FullName, typeof(CheckDateActivity).FullName
        ]),
        (ActivityUiGroup.Queue, [typeof(GetQueueElementActivity).FullName,
            typeof(PushQueueElementActivity).FullName,
            typeof(GetRabbitMQMessageActivity).FullName, 
            typeof(GetKafkaMessageActivity).FullName,
            typeof(QueueTriggerActivity).FullName]),
        (ActivityUiGroup.Bot, [typeof(EmailMonitoringActivity).FullName,
            typeof(SendEmailActivity).FullName, 
            typeof(ConfirmationActivity).FullName, typeof(GetTgMessagesActivity).FullName]),
        (ActivityUiGroup.Gateways, [
            typeof(MergeGateway).FullName, typeof(SyncGateway).FullName
        ])
    ];

    public static ActivityUiGroup GetUiGroup(string? uniqueName)
    {
        // StartActivity is in none of the lists, so it is handled here before the search.
        if (uniqueName == typeof(StartActivity).FullName)
            return ActivityUiGroup.Undefined;
        // A name with no match yields the default tuple, and its Group then goes through the same
        // check below. A null name matches nothing here.
        ActivityUiGroup group = AvailableGroups.SingleOrDefault(x =>
            x.ActivityUniqueNames.Contains(uniqueName)).Group;
        // Names in the Undefined list, such as "Undefined", reach this point as Undefined and are
        // returned as Unknown, not Undefined.
        if (group != ActivityUiGroup.Undefined)
            return group;
        return ActivityUiGroup.Unknown;
    }
}
