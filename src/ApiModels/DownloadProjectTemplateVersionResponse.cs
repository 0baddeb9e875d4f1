/*
 * Holds a downloaded project template version as a file name and raw bytes.
 */
namespace Master.ApiModels
{
    public class DownloadProjectTemplateVersionResponse
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }
}
