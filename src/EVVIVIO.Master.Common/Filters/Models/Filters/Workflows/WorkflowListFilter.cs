namespace EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

/// <summary>
/// Filter set of the list of workflows.
/// </summary>
public class WorkflowListFilter : ListFilterBase;
