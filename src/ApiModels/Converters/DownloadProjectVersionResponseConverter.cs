/*
 * Write-only JSON converter that turns a download response into an object with fileName and
 * fileData, where fileData holds the file bytes as a Base64 string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Master.ApiModels.Converters;

public class DownloadProjectVersionResponseConverter : JsonConverter<DownloadProjectVersionResponse>
{
    public override DownloadProjectVersionResponse Read(
        ref Utf8JsonReader reader, 
        Type typeToConvert, 
        JsonSerializerOptions options) => throw new NotSupportedException();

    public override void Write(
        Utf8JsonWriter writer, 
        DownloadProjectVersionResponse value, 
        JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        writer.WriteString("fileName", value.FileName);

        writer.WritePropertyName("fileData");
        // Base64 uses only letters, digits, +, / and =, so the quoted text is already a valid JSON
        // string and validation can be skipped; bytes 1,2,3 become "AQID".
        writer.WriteRawValue($"\"{Convert.ToBase64String(value.FileData)}\"", true);

        writer.WriteEndObject();
        writer.Flush();
    }
}
