/*
 * Converts FilterSetItem to and from JSON by reflection over one cached property list, so Read and
 * Write always handle the same properties. Read buffers the whole object, matches each JSON name
 * to a property and sets it. Write emits every listed property in the list's order.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.Common.JsonConverters;

/// <summary>
/// Reads a saved filter item as page scripts write it: property names in any case, and values of
/// text properties given as numbers, booleans or arrays are kept as their JSON text. The link back
/// to the filter set is neither read nor written.
/// </summary>
public class FilterSetItemConverter : JsonConverter<FilterSetItem>
{
    /// <summary>
    /// Built once for the type; properties of type FilterSet are left out, so the link back to the
    /// set is never touched.
    /// </summary>
    private static readonly PropertyInfo[] Properties = typeof(FilterSetItem)
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.CanWrite && p.PropertyType != typeof(FilterSet))
        .ToArray();

    public override FilterSetItem Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException($"Unexpected {reader.TokenType} where a filter item was expected");
        }

        var item = new FilterSetItem();
        // ParseValue consumes the whole object, which leaves the reader past its end, as the
        // serializer expects of a converter.
        using var document = JsonDocument.ParseValue(ref reader);
        foreach (var element in document.RootElement.EnumerateObject())
        {
            var property = Properties.FirstOrDefault(p => string.Equals(p.Name, element.Name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                // Unknown names are ignored; when a name repeats, each later value overwrites the
                // earlier one, so the last wins.
                continue;
            }

            object? value;
            if (property.PropertyType == typeof(string))
            {
                // For example, 5 becomes "5", true becomes "true" and [1,2] becomes "[1,2]".
                value = element.Value.ValueKind switch
                {
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    JsonValueKind.String => element.Value.GetString(),
                    _ => element.Value.GetRawText()
                };
            }
            else
            {
                // The converters and settings in the options also apply to these values.
                value = element.Value.Deserialize(property.PropertyType, options);
            }

            property.SetValue(item, value);
        }

        return item;
    }

    public override void Write(Utf8JsonWriter writer, FilterSetItem value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        foreach (var property in Properties)
        {
            // Null values are written too, because each property is serialized here without an
            // ignore check.
            writer.WritePropertyName(options.PropertyNamingPolicy?.ConvertName(property.Name) ?? property.Name);
            JsonSerializer.Serialize(writer, property.GetValue(value), property.PropertyType, options);
        }

        writer.WriteEndObject();
    }
}
