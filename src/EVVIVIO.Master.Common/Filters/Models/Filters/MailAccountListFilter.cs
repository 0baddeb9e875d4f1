namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of mail accounts.
/// </summary>
public class MailAccountListFilter : ListFilterBase;
