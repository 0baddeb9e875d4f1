namespace EVVIVIO.Master.Workflows.Contracts.Models.Enums;

/// <summary>
/// How a mail account signs in, numbered as EVVIVIO.Master.Common.Enums.MailAuthenticationTypes
/// (Password is Standard), which the mappings cast by number.
/// </summary>
public enum MailAuthenticationTypes
{
    Password = 0,
    OAuth = 2,
}
