namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A workflow offered for deletion, with the schedulers and event subscriptions (id and name) that
/// still use it and block the deletion.
/// </summary>
public class WorkflowSchemaDeleteViewItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public Dictionary<long, string>? DependentSchedulers { get; set; }

    public Dictionary<long, string>? DependentSubscriptions { get; set; }

    public string? ErrorMessage { get; set; }
}
