namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of document templates.
/// </summary>
public class IdpTemplateListFilter : ListFilterBase;
