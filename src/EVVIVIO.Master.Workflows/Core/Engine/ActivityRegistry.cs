/*
 * Keeps one instance of each runnable activity, keyed by its definition's unique name, for the
 * runner to look up per activity model. The constructor adds the flow activities and
 * RegisterCustom adds the custom ones later. Find gives null for a name never added;
 * WhyNotRunnable then builds the comment: a reason for a known unreachable type first, then a note
 * for an unregistered custom type, else a generic message.
 */
using System.Collections.Concurrent;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Activities.Gateways;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// The activities the engine runs, by unique name: the flow activities from the start, the custom
/// ones (robots, data queues, HTTP, mail) once registered.
/// </summary>
public sealed class ActivityRegistry
{
    /// <summary>
    /// Activity types of the designer that need systems this server does not reach.
    /// </summary>
    private static readonly Dictionary<string, string> Unavailable = new()
    {
        [typeof(GetKafkaMessageActivity).FullName!] = "it reads from a Kafka broker, and this server connects to none",
        [typeof(GetRabbitMQMessageActivity).FullName!] = "it reads from a RabbitMQ broker, and this server connects to none",
        [typeof(GetTgMessagesActivity).FullName!] = "it reads Telegram messages, and this server connects to no Telegram bot",
    };

    /// <summary>
    /// Concurrent, so RegisterCustom can add entries while runs look activities up.
    /// </summary>
    private readonly ConcurrentDictionary<string, IActivity> _activities = new();

    public ActivityRegistry()
    {
        Register(new StartActivity(), new WaitActivity(), new ConditionActivity(), new CounterActivity(), new SetCounterActivity(),
            new CheckDateActivity(), new ParallelExecutionActivity(), new MergeGateway(), new SyncGateway(),
            new ConfirmationActivity());
    }

    /// <summary>
    /// A sorted copy taken at each read; a later registration does not change a list already
    /// returned.
    /// </summary>
    public IReadOnlyCollection<IActivity> Activities => _activities.Values.OrderBy(a => a.Definition.Name).ToList();

    private static readonly Func<IActivity>[] Custom =
    [
        () => new RunWorkActivity(), () => new PushQueueElementActivity(), () => new GetQueueElementActivity(),
        () => new HttpRequestActivity(), () => new SendEmailActivity(),
    ];

    /// <summary>
    /// Must name the same types as Custom, or WhyNotRunnable cannot tell an unregistered custom
    /// activity from an unknown one.
    /// </summary>
    private static readonly string[] CustomNames =
    [
        typeof(RunWorkActivity).FullName!, typeof(PushQueueElementActivity).FullName!, typeof(GetQueueElementActivity).FullName!,
        typeof(HttpRequestActivity).FullName!, typeof(SendEmailActivity).FullName!,
    ];

    /// <summary>
    /// Creates fresh instances on each call; on a repeat call Register keeps the ones already
    /// added.
    /// </summary>
    public void RegisterCustom() => Register(Custom.Select(create => create()).ToArray());

    /// <summary>
    /// A null or unknown name gives null, which the runner logs as an error with WhyNotRunnable's
    /// reason.
    /// </summary>
    public IActivity? Find(string? uniqueName) => uniqueName != null && _activities.TryGetValue(uniqueName, out var activity) ? activity : null;

    /// <summary>
    /// Why an activity type that the engine does not know cannot run.
    /// </summary>
    public static string WhyNotRunnable(string? uniqueName, string? name) =>
        Unavailable.TryGetValue(uniqueName ?? string.Empty, out var reason)
            ? $"The activity {name} cannot run: {reason}."
            : CustomNames.Contains(uniqueName)
                ? $"The activity {name} is a custom activity, and custom activities are not registered (feature WorkflowCustomActivity)."
                : $"The activity {name} ({uniqueName}) is not an activity this server runs.";

    private void Register(params IActivity[] activities)
    {
        foreach (var activity in activities)
        {
            // TryAdd keeps the first activity of a unique name and drops any later one with the
            // same name.
            _activities.TryAdd(activity.Definition.UniqueName, activity);
        }
    }
}
