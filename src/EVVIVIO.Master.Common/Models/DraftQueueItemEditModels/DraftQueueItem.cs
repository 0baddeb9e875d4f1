using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Master.Common.Models.DraftQueueItemEditModels;

/// <summary>
/// One field of a draft data queue item's form; a draft's Data holds a JSON list of these.
/// </summary>
public class DraftQueueItem
{
    /// <summary>
    /// Key of the field in the item's input data.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Kind of the value: "string", "number", "boolean" or "datetime".
    /// </summary>
    public string Type { get; set; } = "string";

    public bool Editable { get; set; } = true;

    /// <summary>
    /// The value as entered; after reading from JSON it is a <see cref="JsonElement"/>.
    /// </summary>
    public object? Value { get; set; }

    [JsonIgnore]
    public bool IsString => string.Equals(Type, "string", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsBoolean => string.Equals(Type, "boolean", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsDateTime => string.Equals(Type, "datetime", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The input type that edits a field that is neither text nor a date.
    /// </summary>
    [JsonIgnore]
    public string HtmlType => IsBoolean ? "checkbox"
        : string.Equals(Type, "number", StringComparison.OrdinalIgnoreCase) ? "number"
        : "text";

    /// <summary>
    /// The value as an input shows it; dates in the datetime-local form.
    /// </summary>
    public string ToStringValue()
    {
        var value = Value is JsonElement element
            ? element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => element.GetRawText(),
            }
            : Convert.ToString(Value, CultureInfo.InvariantCulture);
        if (IsDateTime && !string.IsNullOrEmpty(value)
            && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return date.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
        }
        return value ?? string.Empty;
    }

    public bool ToBooleanValue()
    {
        return Value switch
        {
            bool flag => flag,
            JsonElement { ValueKind: JsonValueKind.True } => true,
            JsonElement { ValueKind: JsonValueKind.String } element => bool.TryParse(element.GetString(), out var parsed) && parsed,
            string text => bool.TryParse(text, out var parsed) && parsed,
            _ => false,
        };
    }
}
