/*
 * Pairs a file name with raw bytes for a project version download.
 */
using System.Text.Json.Serialization;
using Master.ApiModels.Converters;

namespace Master.ApiModels
{
    /// <summary>
    /// A custom converter handles JSON serialization instead of the default property mapping.
    /// </summary>
    [JsonConverter(typeof(DownloadProjectVersionResponseConverter))]
    public class DownloadProjectVersionResponse
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }
}
