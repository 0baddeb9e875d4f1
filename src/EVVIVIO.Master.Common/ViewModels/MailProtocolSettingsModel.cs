using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The server settings of one mail protocol (SMTP or IMAP) of a mail account, with the credentials
/// used when the protocol does not share the mailbox ones.
/// </summary>
public class MailProtocolSettingsModel : MailAccessSettingsModel
{
    public MailProtocolSettingsModel()
    {
    }

    public MailProtocolSettingsModel(MailAccountSettingsProtocol protocol)
    {
        ArgumentNullException.ThrowIfNull(protocol);

        Id = protocol.Id;
        Protocol = protocol.Protocol;
        Host = protocol.Host;
        Port = protocol.Port;
        EnableSsl = protocol.EnableSsl;
        AnonymousAuthentication = protocol.AnonymousAuthentication;
        Email = protocol.Email;
        Login = protocol.Login;
        Password = protocol.Password;
    }

    public MailProtocols Protocol { get; set; }

    public string Host { get; set; }

    public int? Port { get; set; }

    public bool AnonymousAuthentication { get; set; }
}
