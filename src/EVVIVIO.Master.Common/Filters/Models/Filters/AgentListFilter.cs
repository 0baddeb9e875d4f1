namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of agents.
/// </summary>
public class AgentListFilter : ListFilterBase;
