namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// A mail account of the list with the logins, addresses and servers of its protocols.
/// </summary>
public class MailAccountListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string AuthenticationType { get; set; } = null!;

    public List<string> Logins { get; set; } = [];

    public List<string> Emails { get; set; } = [];

    public List<string> MailServers { get; set; } = [];

    public long? AccessGroupId { get; set; }
}
