using EVVIVIO.Master.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// One protocol of a mail account; the password is never returned.
/// </summary>
public class MailProtocolDetailsResponse
{
    public MailProtocols Protocol { get; set; }

    public string? Host { get; set; }

    public int Port { get; set; }

    public bool EnableSsl { get; set; }

    public bool AnonymousAuthentication { get; set; }

    public string? Email { get; set; }

    public string? Login { get; set; }
}
