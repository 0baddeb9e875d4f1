using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Services.WorkflowsUI.Dropdowns;

public interface IDropdownLookupService
{
    /// <summary>
    /// The entries a parameter's dropdown offers for the given source.
    /// </summary>
    Task<List<DropdownEntry>> FetchDropdownValuesAsync(DropdownDataLookupSource source, bool addSourceName,
        Dictionary<string, ActivityDefinition> activitiyDefinitions, CancellationToken cancellationToken = default);
}
