namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// One named value of the extended (OAuth) settings of a mail account.
/// </summary>
public class ExtendedSettingModel
{
    public string Name { get; set; }

    public string Value { get; set; }
}
