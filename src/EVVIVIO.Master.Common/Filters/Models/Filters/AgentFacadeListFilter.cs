namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of agents (read-only list).
/// </summary>
public class AgentFacadeListFilter : ListFilterBase;
