namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of audit log.
/// </summary>
public class AuditListFilter : ListFilterBase;
