using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The create and edit form of a mail account: the mailbox credentials, or Office 365 settings, and
/// the optional SMTP and IMAP server settings.
/// </summary>
public class MailAccountSettingsViewModel : MailAccessSettingsModel
{
    public string Name { get; set; }

    public string Description { get; set; }

    public bool IsDefault { get; set; }

    public long? AccessGroupId { get; set; }

    public bool UseOffice365 { get; set; }

    public Office365SettingsModel Office365Settings { get; set; } = new();

    public bool UseDifferentEmailCredentials { get; set; }

    public bool UseSmtpAdjustments { get; set; }

    public MailProtocolSettingsModel SmtpAdjustments { get; set; } = new() { Protocol = MailProtocols.Smtp };

    public bool UseImapAdjustments { get; set; }

    public MailProtocolSettingsModel ImapAdjustments { get; set; } = new() { Protocol = MailProtocols.Imap };
}
