namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The credentials of a mailbox: address, login and password.
/// </summary>
public class MailAccessSettingsModel
{
    public long Id { get; set; }

    public string Email { get; set; }

    public string Login { get; set; }

    public string Password { get; set; }

    public bool EnableSsl { get; set; }
}
