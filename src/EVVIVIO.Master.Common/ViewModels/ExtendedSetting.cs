namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// One named value of ExtendedSettings.
/// </summary>
public class ExtendedSetting
{
    public string Name { get; set; }

    public string Value { get; set; }
}
