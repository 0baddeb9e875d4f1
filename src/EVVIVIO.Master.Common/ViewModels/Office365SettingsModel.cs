namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The Office 365 application settings of a mail account.
/// </summary>
public class Office365SettingsModel
{
    public string Email { get; set; }

    public string TenantId { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string UserObjectId { get; set; }
}
