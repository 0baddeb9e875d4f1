using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// Further table settings the list page stores as JSON; they are kept as sent. The work definitions
/// list shows only the items of default queues when ShowDefaultQueueOnly is set.
/// </summary>
public class TableExtendedSettings
{
    public bool? ShowDefaultQueueOnly { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; }
}
