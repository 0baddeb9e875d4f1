using System.Collections.Concurrent;
using System.Globalization;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// The state of one run of a workflow: the values of its parameters, the results, states and
/// counters of its activities.
/// </summary>
public sealed class WorkflowRun
{
    private readonly ConcurrentDictionary<(Guid, string), ActivityResult> _results = new();
    private readonly ConcurrentDictionary<Guid, (ActivityStatuses Status, bool IsCurrent)> _states = new();
    private readonly ConcurrentDictionary<Guid, int> _arrivals = new();

    public WorkflowRun(long schemaId, WorkflowStartTypes startType, ActivitySequenceModel sequence, List<ActivityParameter> parameters)
    {
        SchemaId = schemaId;
        StartType = startType;
        Sequence = sequence;
        // The parameters given at the start replace the workflow's own of the same name.
        Parameters = sequence.Parameters.Where(p => parameters.All(g => g.Name != p.Name)).Concat(parameters).ToList();
    }

    /// <summary>
    /// Time-ordered (version 7), so a newer run sorts after an older one by id.
    /// </summary>
    public Guid InstanceId { get; } = Guid.CreateVersion7();
    public long SchemaId { get; }
    public WorkflowStartTypes StartType { get; }
    public ActivitySequenceModel Sequence { get; }
    public List<ActivityParameter> Parameters { get; }
    public ConcurrentDictionary<Guid, long> Counters { get; } = new();

    /// <summary>
    /// Why the run failed: the first activity that ended in an error with no error link.
    /// </summary>
    public string? Failure { get; private set; }

    public void Fail(string message) => Failure ??= message;

    public void SetResult(Guid activityId, ActivityResult result) => _results[(activityId, result.Name)] = result;

    public string? GetResult(Guid activityId, string name) => _results.TryGetValue((activityId, name), out var result) ? result.Value : null;

    public void SetState(Guid activityId, ActivityStatuses status, bool isCurrent) => _states[activityId] = (status, isCurrent);

    public List<(Guid ActivityId, ActivityStatuses Status, bool IsCurrent)> States() =>
        _states.Select(s => (s.Key, s.Value.Status, s.Value.IsCurrent)).ToList();

    /// <summary>
    /// Counts a token arriving at a join; true once tokens have come over all
    /// <paramref name="incoming"/> links, which starts the count again.
    /// </summary>
    public bool Arrive(Guid activityId, int incoming)
    {
        lock (_arrivals)
        {
            var count = _arrivals.GetValueOrDefault(activityId) + 1;
            _arrivals[activityId] = count >= incoming ? 0 : count;
            return count >= incoming;
        }
    }

    public string? ParameterValue(Guid id) => ParameterText(Parameters.FirstOrDefault(p => p.Id == id));

    public string? ParameterValue(string name) => ParameterText(Parameters.FirstOrDefault(p => p.Name == name));

    /// <summary>
    /// The text with its tags replaced by the values they stand for (empty where there is none).
    /// </summary>
    public string? Resolve(string? text) => text == null ? null : WorkflowTags.Replace(text, (activity, name) =>
        (activity.HasValue ? GetResult(activity.Value, name) : ParameterValue(name)) ?? string.Empty);

    /// <summary>
    /// The value a parameter of the plain kinds holds, or its default.
    /// </summary>
    public string? ParameterText(ActivityParameter? parameter) => parameter switch
    {
        ActivityParameter.PlainTextParameter p => Resolve(p.Value ?? p.DefaultValue),
        ActivityParameter.MultilineTextParameter p => Resolve(p.Value ?? p.DefaultValue),
        ActivityParameter.RichTextParameter p => Resolve(p.Value ?? p.DefaultValue),
        ActivityParameter.AdvancedTextParameter p => Resolve(p.Value ?? p.DefaultValue),
        ActivityParameter.SecureTextParameter p => p.Value,
        ActivityParameter.PlainNumberParameter p => (p.Value ?? p.DefaultValue)?.ToString(CultureInfo.InvariantCulture),
        ActivityParameter.BooleanParameter p => (p.Value ?? p.DefaultValue)?.ToString(),
        ActivityParameter.DateTimeParameter p => (p.Value ?? p.DefaultValue)?.ToString("O", CultureInfo.InvariantCulture),
        ActivityParameter.ActivityResultPropParameter p => Result(p.Value),
        _ => null,
    };

    public string? Result(ActivityResultParameter? reference) => reference == null ? null : GetResult(reference.ActivityId, reference.ResultName);
}
