namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of licence usage.
/// </summary>
public class LicenseUtilizationListFilter : ListFilterBase;
