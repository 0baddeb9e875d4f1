namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// The result of a connectivity check of a mail account, one item a protocol.
/// </summary>
public class MailAccountConnectivityResponse
{
    public List<MailAccountConnectivityResultItem> Results { get; set; } = [];
}
