using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Activities.Gateways;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using EVVIVIO.Master.Workflows.Services;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// Runs saved workflows. A run starts at the Start activity and follows the links of the port
/// whose outcome each activity gives; several matching links run at once. An activity that ends
/// in an error with no error link fails the run and stops its other branches. Each activity run is
/// logged; the run itself is a history row, and the schema keeps the state of its last run.
/// </summary>
public sealed class WorkflowRunner
{
    private readonly IServiceScopeFactory _scopes;
    private readonly IMasterDatabaseFactory _database;
    private readonly ActivityRegistry _registry;
    private readonly WorkflowNotificationService _notifications;
    private readonly ILogger<WorkflowRunner> _logger;

    public WorkflowRunner(IServiceScopeFactory scopes, IMasterDatabaseFactory database, ActivityRegistry registry,
        WorkflowNotificationService notifications, ILogger<WorkflowRunner> logger)
    {
        _scopes = scopes;
        _database = database;
        _registry = registry;
        _notifications = notifications;
        _logger = logger;
    }

    /// <summary>
    /// Checks and starts a run of the schema and gives its instance id; the run goes on in the
    /// background until it ends or <paramref name="cancellationToken"/> stops it, and then calls
    /// <paramref name="ended"/>.
    /// </summary>
    /// <exception cref="WorkflowStartingException">the schema does not exist or cannot be run</exception>
    public async Task<Guid> StartAsync(long schemaId, WorkflowStartTypes startType, List<ActivityParameter> parameters, IMasterUser? user,
        CancellationToken cancellationToken, Action? ended = null)
    {
        var schema = await _database.GetByIdAsync<WorkflowSchema>(schemaId);
        if (schema == null || schema.IsDeleted)
        {
            throw new WorkflowStartingException($"Workflow {schemaId} does not exist.");
        }

        ActivitySequenceModel sequence;
        ActivityModel start;
        try
        {
            sequence = ActivitySequenceSerializer.Deserialize(schema.ActivitySequence);
            start = Check(sequence);
        }
        catch (Exception e) when (e is WorkflowBuildingException or System.Text.Json.JsonException)
        {
            throw new WorkflowStartingException($"Workflow {schema.Name} cannot be run: {e.Message}", e);
        }

        var run = new WorkflowRun(schemaId, startType, sequence, parameters ?? []);
        var now = DateTime.UtcNow;
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(new WorkflowHistory
            {
                Id = run.InstanceId, WorkflowSchemaId = schemaId, StartType = startType, Status = WorkflowStatuses.Executing, StartTime = now,
                UserId = user?.Id, UserName = user?.Login,
            });
            var stored = await db.FindAsync<WorkflowSchema>(s => s.Id == schemaId);
            stored!.LastStatus = WorkflowStatuses.Executing;
            stored.LastInstanceId = run.InstanceId;
            stored.LastStartTime = now;
            stored.LastEndTime = null;
            await db.CommitAsync();
        }, CancellationToken.None);
        _notifications.Publish(new WorkflowStateChangedNotification(schemaId, run.InstanceId, WorkflowStatuses.Executing, now));

        _ = Task.Run(() => RunAsync(run, start, cancellationToken, ended), CancellationToken.None);
        return run.InstanceId;
    }

    /// <summary>
    /// The Start activity of a sequence whose links all join its activities.
    /// </summary>
    /// <exception cref="WorkflowBuildingException">the sequence has no single Start activity or a link to nowhere</exception>
    public static ActivityModel Check(ActivitySequenceModel sequence)
    {
        var starts = sequence.Activities.Where(a => a.UniqueName == typeof(StartActivity).FullName).ToList();
        if (starts.Count != 1)
        {
            throw new WorkflowBuildingException("A workflow needs exactly one Start activity.");
        }

        var ids = sequence.Activities.Select(a => a.Id).ToHashSet();
        if (sequence.Connections.Any(c => !ids.Contains(c.SourceId) || !ids.Contains(c.TargetId)))
        {
            throw new WorkflowBuildingException("A link joins an activity that is not in the workflow.");
        }

        return starts[0];
    }

    private async Task RunAsync(WorkflowRun run, ActivityModel start, CancellationToken stopToken, Action? ended)
    {
        using var branches = CancellationTokenSource.CreateLinkedTokenSource(stopToken);
        string? comment = null;
        try
        {
            await RunActivityAsync(run, start, branches);
        }
        catch (OperationCanceledException) when (branches.IsCancellationRequested)
        {
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Workflow {SchemaId} run {InstanceId} failed", run.SchemaId, run.InstanceId);
            comment = e.Message;
        }

        var status = run.Failure != null || comment != null ? WorkflowStatuses.Failure
            : stopToken.IsCancellationRequested ? WorkflowStatuses.Stopped
            : WorkflowStatuses.Success;
        comment = run.Failure ?? comment ?? (status == WorkflowStatuses.Stopped ? "Stopped on request" : null);
        await EndAsync(run, status, comment, ended);
    }

    /// <summary>
    /// Stores the end of the run, releases the run (<paramref name="ended"/>), then tells the
    /// listeners, so that a listener may start the schema again at once.
    /// </summary>
    private async Task EndAsync(WorkflowRun run, WorkflowStatuses status, string? comment, Action? ended)
    {
        var now = DateTime.UtcNow;
        try
        {
            await _database.RunInTransactionAsync(async db =>
            {
                var history = await db.FindAsync<WorkflowHistory>(h => h.Id == run.InstanceId);
                history!.Status = status;
                history.EndTime = now;
                history.Comment = comment;
                var schema = await db.FindAsync<WorkflowSchema>(s => s.Id == run.SchemaId);
                if (schema!.LastInstanceId == run.InstanceId)
                {
                    schema.LastStatus = status;
                    schema.LastEndTime = now;
                }

                await db.CommitAsync();
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "The end of workflow run {InstanceId} was not stored", run.InstanceId);
        }

        ended?.Invoke();
        _notifications.Publish(new WorkflowStateChangedNotification(run.SchemaId, run.InstanceId, status, now));
    }

    private async Task RunActivityAsync(WorkflowRun run, ActivityModel activity, CancellationTokenSource branches)
    {
        // Each activity continues on a fresh stack, so long loops do not nest calls.
        await Task.Yield();
        var token = branches.Token;
        token.ThrowIfCancellationRequested();
        var connections = run.Sequence.Connections;
        if (activity.UniqueName == typeof(SyncGateway).FullName && !run.Arrive(activity.Id, connections.Count(c => c.TargetId == activity.Id)))
        {
            return;
        }

        var (context, outcome, name) = await ExecuteAsync(run, activity, token);
        var next = connections.Where(c => c.SourceId == activity.Id
            && (context.Port == null ? Matches(c.SourcePort, outcome) : string.Equals(c.SourcePort, context.Port, StringComparison.OrdinalIgnoreCase))).ToList();
        if (next.Count == 0 && outcome == PortOutcomes.Error)
        {
            run.Fail($"{name}: {context.Comment}");
            branches.Cancel();
            return;
        }

        var activities = run.Sequence.Activities;
        await Task.WhenAll(next.Select(c => RunActivityAsync(run, activities.First(a => a.Id == c.TargetId), branches)));
    }

    /// <summary>
    /// Runs the tasks of a block (activities that no link reaches) at once, each logged as an activity
    /// of the run; their outcomes in the order of <paramref name="tasks"/>.
    /// </summary>
    public async Task<PortOutcomes[]> RunTasksAsync(WorkflowRun run, IEnumerable<ActivityModel> tasks, CancellationToken token) =>
        (await Task.WhenAll(tasks.Select(t => ExecuteAsync(run, t, token)))).Select(r => r.Outcome).ToArray();

    /// <summary>
    /// Runs one activity in a scope of its own, logs it and reports its state.
    /// </summary>
    private async Task<(ActivityContext Context, PortOutcomes Outcome, string Name)> ExecuteAsync(WorkflowRun run, ActivityModel activity, CancellationToken token)
    {
        var implementation = _registry.Find(activity.UniqueName);
        var name = string.IsNullOrEmpty(activity.Name) ? implementation?.Definition.Name ?? activity.UniqueName : activity.Name;
        Report(run, activity.Id, ActivityStatuses.InProgress, true);
        var log = new WorkflowLog { WorkflowInstanceId = run.InstanceId, ActivityId = activity.Id, ActivityName = name, StartTime = DateTime.UtcNow };

        PortOutcomes outcome;
        using var scope = _scopes.CreateScope();
        var context = new ActivityContext(run, activity, scope.ServiceProvider, token);
        try
        {
            if (implementation == null)
            {
                context.Comment = ActivityRegistry.WhyNotRunnable(activity.UniqueName, name);
                outcome = PortOutcomes.Error;
            }
            else
            {
                outcome = await implementation.ExecuteAsync(context);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            await WriteLogAsync(log, ActivityStatuses.Blocked, "Stopped");
            Report(run, activity.Id, ActivityStatuses.Blocked, false);
            throw;
        }
        catch (Exception e)
        {
            context.Comment = e.Message;
            outcome = PortOutcomes.Error;
        }

        var status = outcome == PortOutcomes.Error ? ActivityStatuses.Failed : ActivityStatuses.Succeeded;
        await WriteLogAsync(log, status, context.Comment);
        Report(run, activity.Id, status, false);

        return (context, outcome, name);
    }

    /// <summary>
    /// A link leaves a port by the outcome's name ("Success", "Error", "Completed" for both); a
    /// link with no port name or from a plain port (Undefined) leaves on success, one from an error
    /// port (Unexpected) on error.
    /// </summary>
    private static bool Matches(string? port, PortOutcomes outcome) =>
        string.IsNullOrEmpty(port) ? outcome == PortOutcomes.Success : Enum.TryParse<PortOutcomes>(port, true, out var value) && value switch
        {
            PortOutcomes.Undefined => outcome == PortOutcomes.Success,
            PortOutcomes.Unexpected => outcome == PortOutcomes.Error,
            _ => (value & outcome) != 0,
        };

    private Task WriteLogAsync(WorkflowLog log, ActivityStatuses status, string? comment)
    {
        log.Status = status;
        log.Comment = comment;
        log.EndTime = DateTime.UtcNow;
        return _database.RunInTransactionAsync(async db =>
        {
            db.Insert(log);
            await db.CommitAsync();
        });
    }

    private void Report(WorkflowRun run, Guid activityId, ActivityStatuses status, bool isCurrent)
    {
        run.SetState(activityId, status, isCurrent);
        _notifications.Publish(new ActivityNotification(run.SchemaId, run.InstanceId,
            run.States().Select(s => new ActivityStateNotification(s.ActivityId, s.Status, s.IsCurrent)).ToList()));
    }
}
