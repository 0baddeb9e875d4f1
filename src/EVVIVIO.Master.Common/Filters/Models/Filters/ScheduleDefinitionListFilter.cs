namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of schedule definitions.
/// </summary>
public class ScheduleDefinitionListFilter : ListFilterBase;
