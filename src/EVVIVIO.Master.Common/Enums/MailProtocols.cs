namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Mail server protocols of a mail account. Cast to and from the API enum by number.
/// </summary>
public enum MailProtocols
{
    Imap,
    Smtp,
}
