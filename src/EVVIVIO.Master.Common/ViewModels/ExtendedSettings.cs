namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Named settings of a mail account beyond its plain fields, such as the Office 365 client settings.
/// </summary>
public class ExtendedSettings
{
    public List<ExtendedSetting> Settings { get; set; } = [];
}
