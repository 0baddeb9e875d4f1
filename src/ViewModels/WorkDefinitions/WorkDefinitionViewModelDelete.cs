using System.Collections.Generic;

namespace Master.ViewModels.WorkDefinitions;

/// <summary>
/// Defines the model for deleting a workdefinition
/// </summary>
public record WorkDefinitionViewModelDelete : WorkDefinitionViewModel
{
    /// <summary>
    /// Dictionary with the processes that use the workdefinition, it consists of the process ID and the Process caption
    /// </summary>
    public Dictionary<long, string>? DependentProcesses { get; set; }

    /// <summary>
    /// Dictionary with the schedulers that use the workdefinition, it consists of the Scheduler ID and the Scheduler caption
    /// </summary>
    public Dictionary<long, string>? DependentSchedulers { get; set; }

    /// <summary>
    /// Dictionary with the subscriptions that use the workdefinition, it consists of the Subscription ID and the Subscription caption
    /// </summary>
    public Dictionary<long, string>? DependentSubscriptions { get; set; }

    /// <summary>
    /// Holds ErrorMessage info if validation fails
    /// </summary>
    public string? ErrorMessage { get; set; }
}
