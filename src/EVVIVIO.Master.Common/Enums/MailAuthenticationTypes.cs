namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// How a mail account signs in. Cast to and from the workflow enum by number.
/// </summary>
public enum MailAuthenticationTypes
{
    Standard,
    Office365,
    OAuth,
}
