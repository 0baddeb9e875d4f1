namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The extended settings of an OAuth mail account (TenantId, ClientId, ClientSecret, UserObjectId, Email).
/// </summary>
public class ExtendedSettingsApiModel
{
    public List<ExtendedSettingModel> Settings { get; set; } = [];
}
