namespace EVVIVIO.Master.Common.Models;

/// <summary>
/// A stored setting read for display: its value, or the error met while decrypting it.
/// </summary>
public class SettingValueModel
{
    public string? Value { get; set; }

    public Exception? DecryptionException { get; set; }
}
