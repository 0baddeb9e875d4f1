using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Further table settings the list page stores as JSON; they are kept as sent.
/// </summary>
public class TableExtendedSettings
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; }
}
