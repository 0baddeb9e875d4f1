/*
 * Entity for the connection settings of one mail protocol of a mail account: host, port and SSL,
 * an anonymous authentication flag, and email, login and password for signing in.
 */
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class MailAccountSettingsProtocol : IEntity
{
    public long Id { get; set; }
    public long MailAccountSettingsId { get; set; }
    public MailAccountSettings MailAccountSettings { get; set; } = null!;
    public MailProtocols Protocol { get; set; }
    public string? Host { get; set; }
    public int Port { get; set; }
    public bool EnableSsl { get; set; }
    public bool AnonymousAuthentication { get; set; }
    public string? Email { get; set; }
    public string? Login { get; set; }
    public string? Password { get; set; }
}
