/*
 * Write-only JSON converter that writes a file response as an object with key and value, where
 * value holds the byte content as a Base64 string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Master.ApiModels.Converters;

public class FileResponseConverter : JsonConverter<FileResponse>
{
    /// <summary>
    /// Reading this type from JSON throws NotSupportedException, so the converter serves output
    /// only.
    /// </summary>
    public override FileResponse Read(
        ref Utf8JsonReader reader, 
        Type typeToConvert, 
        JsonSerializerOptions options) => throw new NotSupportedException();

    public override void Write(
        Utf8JsonWriter writer, 
        FileResponse value, 
        JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        writer.WriteString("key", value.Key);

        writer.WritePropertyName("value");
        writer.WriteRawValue($"\"{Convert.ToBase64String(value.Value)}\"", true);

        writer.WriteEndObject();
        writer.Flush();
    }
}
