namespace EVVIVIO.Master.Contracts.Models.Enums;

/// <summary>
/// Mail protocols of the API; Imap and Smtp have the numbers of EVVIVIO.Master.Common.Enums.MailProtocols,
/// which the mapping casts by number.
/// </summary>
public enum MailProtocols
{
    None = -1,
    Imap = 0,
    Smtp = 1,
    Exchange = 2,
}
