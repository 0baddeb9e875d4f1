namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of RPA parameters.
/// </summary>
public class RpaParameterListFilter : ListFilterBase;
