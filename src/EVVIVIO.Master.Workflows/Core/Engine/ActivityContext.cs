using System.Globalization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// What an activity sees while it runs: its model, the run, the services of its own scope, the
/// run's cancellation, and where it puts its results and its log comment.
/// </summary>
public sealed class ActivityContext
{
    public ActivityContext(WorkflowRun run, ActivityModel activity, IServiceProvider services, CancellationToken cancellationToken)
    {
        Run = run;
        Activity = activity;
        Services = services;
        CancellationToken = cancellationToken;
    }

    public WorkflowRun Run { get; }
    public ActivityModel Activity { get; }
    public IServiceProvider Services { get; }
    public CancellationToken CancellationToken { get; }

    /// <summary>
    /// The comment of the activity's log line.
    /// </summary>
    public string? Comment { get; set; }

    /// <summary>
    /// The port the activity chose by name; the run then follows the links of that port, not those
    /// of the outcome.
    /// </summary>
    public string? Port { get; set; }

    public ActivityParameter? Parameter(string name) => Activity.Parameters.FirstOrDefault(p => p.Name == name);

    public void SetResult(string name, ActivityDataTypes type, string? value) => Run.SetResult(Activity.Id, new ActivityResult(name, type, value));

    /// <summary>
    /// The value of the named parameter as text, whatever its kind and source; null when unset.
    /// </summary>
    public async Task<string?> TextAsync(string name)
    {
        var parameter = Parameter(name);
        switch (parameter)
        {
            case ActivityParameter.MultisourceParameter p:
                return p.ValueSourceType switch
                {
                    ParameterSourceTypes.ResultOfPreviousBlock => Run.Result(p.ActivityResult),
                    ParameterSourceTypes.WorkflowParameter => Guid.TryParse(p.Value, out var id) ? Run.ParameterValue(id) : null,
                    ParameterSourceTypes.RpaParameter => long.TryParse(p.Value, out var id) ? await RpaParameterValueAsync(id) : null,
                    _ => Run.Resolve(p.Value),
                };
            case ActivityParameter.ConditionParameter:
            case null:
                return null;
        }

        var type = parameter.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ActivityParameter.SelectorParameter<>))
        {
            return type.GetProperty("Value")!.GetValue(parameter) switch
            {
                SelectorData.ActivityResultParameterData d => Run.Result(d.Value),
                SelectorData d => Convert.ToString(d.GetType().GetProperty("Value")!.GetValue(d), CultureInfo.InvariantCulture),
                _ => null,
            };
        }

        return Run.ParameterText(parameter);
    }

    public async Task<long?> NumberAsync(string name) =>
        long.TryParse(await TextAsync(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;

    public async Task<string> RequiredTextAsync(string name)
    {
        var value = await TextAsync(name);
        return string.IsNullOrEmpty(value) ? throw new InvalidOperationException($"The parameter {name} has no value.") : value;
    }

    public async Task<long> RequiredNumberAsync(string name) =>
        await NumberAsync(name) ?? throw new InvalidOperationException($"The parameter {name} has no number.");

    private Task<string?> RpaParameterValueAsync(long id) =>
        Services.GetRequiredService<IMasterDatabaseFactory>().QueryAsync<RpaParameter, string?>(q => q.Where(p => p.Id == id).Select(p => p.Value).FirstOrDefaultAsync());
}
