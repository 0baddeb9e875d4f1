/*
 * Holds a key with byte content, serialized to JSON through its own converter.
 */
using System.Text.Json.Serialization;
using Master.ApiModels.Converters;

namespace Master.ApiModels
{
    [JsonConverter(typeof(FileResponseConverter))]
    public class FileResponse
    {
        public string Key { get; set; }
        public byte[] Value { get; set; }
    }
}
