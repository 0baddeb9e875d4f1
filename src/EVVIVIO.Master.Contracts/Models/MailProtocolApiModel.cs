using EVVIVIO.Master.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The server and, optionally, own credentials of one protocol of a mail account.
/// </summary>
public class MailProtocolApiModel
{
    public MailProtocols Protocol { get; set; }

    public string Host { get; set; }

    public int Port { get; set; }

    public bool EnableSsl { get; set; }

    public bool AnonymousAuthentication { get; set; }

    public string Email { get; set; }

    public string Login { get; set; }

    public string Password { get; set; }
}
