namespace EVVIVIO.Master.Contracts.Requests.V2.MailAccounts;

/// <summary>
/// Filter of the mail account list: a search term and an access group.
/// </summary>
public class MailAccountListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
