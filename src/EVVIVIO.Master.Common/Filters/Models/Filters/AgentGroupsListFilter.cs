namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of agent groups.
/// </summary>
public class AgentGroupsListFilter : ListFilterBase;
